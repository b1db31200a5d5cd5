using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Mdss;
using Mddso.Common.Providers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.Data;

/// <summary>The data services as a host registers them, over the test database.</summary>
internal static class DataServices
{
    public static async Task<ServiceProvider> CreateAsync()
    {
        await TestDatabase.EnsureReadyAsync();
        var services = new ServiceCollection().AddLogging();
        // TEMPORARY until AddPostgresDbServices compiles.
        var source = DataSourceBuilder.BuildContextDataSource(1, 5);
        services.AddDbContextFactory<FilesDbContext>(o => o.UseNpgsql(source).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Transient);
        services.AddDbContextFactory<CommonDbContext>(o => o.UseNpgsql(source).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Transient);
        services.AddDbContextFactory<CrossTenantCommonDbContext>(o => o.UseNpgsql(source).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Transient);
        services.AddDbContextFactory<Mddso.Common.Data.Contexts.DbContext>(o => o.UseNpgsql(source).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Transient);
        services.AddTransient<IStreamingFilesDbContextFactory>(p => (IStreamingFilesDbContextFactory)Activator.CreateInstance(typeof(IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Providers.StreamingFilesDbContextFactory")!, p, p.GetRequiredService<DbContextOptions<FilesDbContext>>())!);
        services.AddTransient<ITenantProvider, TenantProvider>();
        services.AddTransient<IProjectionHelper<DailyScanStatsProjection>, DailyScanStatsProjectionHelper>();
        services.AddTransient<IDateRangeProjectionHelper<RemediationsStatisticsProjection>, RemediationsStatisticsProjectionHelper>();
        services.AddTransient(typeof(IFileRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.FileRepository")!);
        services.AddTransient(typeof(ICoreScanResultRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.CoreScanResultRepository")!);
        services.AddTransient(typeof(IArchiveCoreScanResultRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.ArchiveCoreScanResultRepository")!);
        services.AddTransient(typeof(IObjectIdentityRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.ObjectIdentityRepository")!);
        services.AddTransient(typeof(ISettingsRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.SettingsRepository")!);
        services.AddTransient(typeof(ITenantRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.TenantRepository")!);
        services.AddTransient(typeof(ISsoConfigRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.SsoConfigRepository")!);
        services.AddTransient(typeof(IRetentionConfigRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.RetentionConfigRepository")!);
        services.AddTransient(typeof(IOnboardingRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.OnboardingRepository")!);
        services.AddTransient(typeof(IOcmInformationRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.OcmInformationRepository")!);
        services.AddTransient(typeof(IEventsRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.EventsRepository")!);
        services.AddTransient<IFileAdvancedRepository, FileAdvancedRepository>();
        services.AddTransient<IScanReuseCacheRepository, ScanReuseCacheRepository>();
        services.AddTransient(typeof(IAdvancedSettingsRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.AdvancedSettingsRepository")!);
        services.AddTransient(typeof(IScanScheduleRepository), typeof(Mddso.Common.Providers.IStreamingFilesDbContextFactory).Assembly.GetType("Mddso.Common.Data.Repositories.Mdss.ScanScheduleRepository")!);
        return services.BuildServiceProvider();
    }
}
