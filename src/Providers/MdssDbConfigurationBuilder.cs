/*
 * Registers the PostgreSQL Entity Framework contexts, context factories and repositories in a
 * dependency-injection container through AddPostgresDbServices. Two Npgsql data sources are built.
 * One is shared by CommonDbContext, the plain DbContext and CrossTenantCommonDbContext, and the
 * other serves FilesDbContext. Each takes its pool size from environment variables. The contexts
 * and factories are transient, run queries without tracking, log execution-strategy retries and
 * retry failed operations up to PostgreSqlMaxRetryCount times. The streaming files factory is the
 * exception, since its options have no retry. Repositories are then registered through a tracing
 * wrapper, and the workflow repository is built by hand inside a decorator.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Mdss;
using Mddso.Common.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using IFileRepository = jalridex.mdss.database.common.IFileRepository;
using IScanRepository = Mddso.Common.Data.Repositories.IScanRepository;
using ITenantProvider = jalridex.mdcs.common.ITenantProvider;
using TenantProvider = jalridex.mdcs.common.TenantProvider;
using MdssRepositories = Mddso.Common.Data.Repositories.Mdss;

namespace Mddso.Common.Providers;

public static class MdssDbConfigurationBuilder
{
    /// <summary>
    /// Retry ceiling given to EnableRetryOnFailure for every context and factory that retries; the
    /// streaming files options do not use it.
    /// </summary>
    private const int PostgreSqlMaxRetryCount = 5;

    /// <summary>
    /// Registers contexts first and repositories second, then returns the same collection so the
    /// call can be chained.
    /// </summary>
    public static IServiceCollection AddPostgresDbServices(this IServiceCollection services)
    {
        AddDatabaseContexts(services);
        InjectRepositories(services);
        return services;
    }

    /// <summary>
    /// Builds one data source per pool and hands it to several registrations, so contexts on the
    /// same source share one connection pool.
    /// </summary>
    private static void AddDatabaseContexts(this IServiceCollection services)
    {
        // A missing or non-numeric variable falls back to the default. For example,
        // COMMONDBCONTEXT_MIN_POOL_SIZE=3 gives 3, while an unset value or "abc" gives 1. Parsed
        // values go to BuildContextDataSource as they are.
        var commonMinPoolSize = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MIN_POOL_SIZE"), out var parsedCommonMinPoolSize) ? parsedCommonMinPoolSize : 1;
        var commonMaxPoolSize = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MAX_POOL_SIZE"), out var parsedCommonMaxPoolSize) ? parsedCommonMaxPoolSize : 5;
        // This source backs CommonDbContext, the plain DbContext and CrossTenantCommonDbContext,
        // so a larger max pool size here affects all three.
        var dataSourceCommon = DataSourceBuilder.BuildContextDataSource(commonMinPoolSize, commonMaxPoolSize);
        // The files pool is sized on its own variables, with the same defaults of 1 and 5, so
        // heavy file traffic does not take connections from the common pool.
        var filesMinPoolSize = int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MIN_POOL_SIZE"), out var parsedFilesMinPoolSize) ? parsedFilesMinPoolSize : 1;
        var filesMaxPoolSize = int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MAX_POOL_SIZE"), out var parsedFilesMaxPoolSize) ? parsedFilesMaxPoolSize : 5;
        var dataSourceFiles = DataSourceBuilder.BuildContextDataSource(filesMinPoolSize, filesMaxPoolSize);

        // Both the context and its options are transient, so each resolution yields a new context.
        // With NoTracking, entities that are read are not change-tracked, and an update must
        // attach them or set their state explicitly.
        services.AddDbContext<CommonDbContext>(options => options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceCommon, a => a.EnableRetryOnFailure(PostgreSqlMaxRetryCount)).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Transient, ServiceLifetime.Transient);

        services.AddDbContext<FilesDbContext>(options => options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceFiles, a => a.EnableRetryOnFailure(PostgreSqlMaxRetryCount)).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Transient, ServiceLifetime.Transient);

        services
            .AddDbContext<Mddso.Common.Data.Contexts.DbContext>(
                options => options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceCommon, o => o.EnableRetryOnFailure(PostgreSqlMaxRetryCount)).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking),
                ServiceLifetime.Transient, ServiceLifetime.Transient);

        // The factories sit alongside the direct registrations for callers that create and dispose
        // their own contexts. The factory itself is also transient.
        services.AddDbContextFactory<CommonDbContext>(options => options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceCommon, a => a.EnableRetryOnFailure(PostgreSqlMaxRetryCount)).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Transient);

        services.AddDbContextFactory<FilesDbContext>(options => options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceFiles, o => o.EnableRetryOnFailure(PostgreSqlMaxRetryCount)).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Transient);

        // These options are built once at registration and captured by the lambda below. They
        // leave out EnableRetryOnFailure and retry logging. With a retrying strategy EF Core
        // buffers query results, so leaving it out lets results stream, but a failed query is not
        // replayed.
        var streamingFilesOptions = new DbContextOptionsBuilder<FilesDbContext>()
            .UseNpgsql(dataSourceFiles)
            .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking)
            .Options;
        // Each resolution creates a new StreamingFilesDbContextFactory that holds the service
        // provider and the shared options instance.
        services.AddTransient<IStreamingFilesDbContextFactory>(provider =>
            new StreamingFilesDbContextFactory(provider, streamingFilesOptions));

        // The cross-tenant context uses the common data source and the same transient,
        // no-tracking, retrying setup as CommonDbContext.
        services.AddDbContext<CrossTenantCommonDbContext>(
            options => options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceCommon, a => a.EnableRetryOnFailure(PostgreSqlMaxRetryCount)).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking),
            ServiceLifetime.Transient, ServiceLifetime.Transient);
        services.AddDbContextFactory<CrossTenantCommonDbContext>(
            options => options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceCommon, o => o.EnableRetryOnFailure(PostgreSqlMaxRetryCount)).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking),
            ServiceLifetime.Transient);

        // WorkflowRepository below takes this factory from the container, so it must stay
        // registered.
        services.AddDbContextFactory<Mddso.Common.Data.Contexts.DbContext>(
            options => options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceCommon, o => o.EnableRetryOnFailure(PostgreSqlMaxRetryCount)).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking),
            ServiceLifetime.Transient);
    }


    /// <summary>
    /// serviceLifeTime defaults to transient and only applies to the AddTraced calls. The workflow
    /// repository is always registered as transient.
    /// </summary>
    private static void InjectRepositories(this IServiceCollection services, ServiceLifetime serviceLifeTime = ServiceLifetime.Transient)
    {
        AddTraced<ITenantProvider, TenantProvider>(services, serviceLifeTime);
        AddTraced<IEventBusTenantProvider, EventBusTenantProvider>(services, serviceLifeTime);
        AddTraced<ITenantRepository, MdssRepositories.TenantRepository>(services, serviceLifeTime);
        AddTraced<ISettingsRepository, MdssRepositories.SettingsRepository>(services, serviceLifeTime);
        AddTraced<ITelemetrySettingsRepository, TelemetrySettingsRepository>(services, serviceLifeTime);
        AddTraced<IProjectionHelper<DailyScanStatsProjection>, DailyScanStatsProjectionHelper>(services, serviceLifeTime);
        AddTraced<IDateRangeProjectionHelper<RemediationsStatisticsProjection>, RemediationsStatisticsProjectionHelper>(services, serviceLifeTime);
        AddTraced<ISsoConfigRepository, MdssRepositories.SsoConfigRepository>(services, serviceLifeTime);
        AddTraced<IRetentionConfigRepository, MdssRepositories.RetentionConfigRepository>(services, serviceLifeTime);
        AddTraced<IOcmInformationRepository, MdssRepositories.OcmInformationRepository>(services, serviceLifeTime);
        AddTraced<IOnboardingRepository, MdssRepositories.OnboardingRepository>(services, serviceLifeTime);
        AddTraced<IEventsRepository, MdssRepositories.EventsRepository>(services, serviceLifeTime);
        AddTraced<ICoreScanResultRepository, MdssRepositories.CoreScanResultRepository>(services, serviceLifeTime);
        AddTraced<IArchiveCoreScanResultRepository, MdssRepositories.ArchiveCoreScanResultRepository>(services, serviceLifeTime);
        AddTraced<IFileRepository, MdssRepositories.FileRepository>(services, serviceLifeTime);
        AddTraced<IObjectIdentityRepository, MdssRepositories.ObjectIdentityRepository>(services, serviceLifeTime);
        // The workflow repository is not traced. WorkflowRepository is built from the DbContext
        // factory and ITenantProvider and wrapped in DefaultWorkflowRepositoryDecorator, and
        // callers of IWorkflowRepository receive that decorator.
        services.AddTransient<IWorkflowRepository, DefaultWorkflowRepositoryDecorator>(provider =>
            new DefaultWorkflowRepositoryDecorator(new WorkflowRepository(provider.GetRequiredService<IDbContextFactory<Mddso.Common.Data.Contexts.DbContext>>(),
                provider.GetRequiredService<ITenantProvider>())));
        AddTraced<IUserRepository, UserRepository>(services, serviceLifeTime);
        AddTraced<IAuthTokenRepository, AuthTokenRepository>(services, serviceLifeTime);
        AddTraced<IPackageRepository, PackageRepository>(services, serviceLifeTime);
        AddTraced<ISmtpRepository, SmtpRepository>(services, serviceLifeTime);
        AddTraced<IJiraRepository, JiraRepository>(services, serviceLifeTime);
        AddTraced<IGlobalLabelKeysRepository, GlobalLabelKeysRepository>(services, serviceLifeTime);
        AddTraced<IScanRepository, ScanRepository>(services, serviceLifeTime);
        AddTraced<IScanAdvancedRepository, ScanAdvancedRepository>(services, serviceLifeTime);
        AddTraced<IFileAdvancedRepository, FileAdvancedRepository>(services, serviceLifeTime);
        AddTraced<IProjectRepository, ProjectRepository>(services, serviceLifeTime);
        AddTraced<IScanStatisticsRepository, ScanStatisticsRepository>(services, serviceLifeTime);
        AddTraced<ITeamsRepository, TeamsRepository>(services, serviceLifeTime);
        AddTraced<IScanScheduleRepository, ScanScheduleRepository>(services, serviceLifeTime);
        AddTraced<ILowsideConfigurationRepository, LowsideConfigurationRepository>(services, serviceLifeTime);
        AddTraced<IHighsideConfigurationRepository, HighsideConfigurationRepository>(services, serviceLifeTime);
        AddTraced<ICrossDomainNotificationRepository, CrossDomainNotificationRepository>(services, serviceLifeTime);
        AddTraced<ICrossDomainLogRepository, CrossDomainLogRepository>(services, serviceLifeTime);
        AddTraced<IAdvancedSettingsRepository, AdvancedSettingsRepository>(services, serviceLifeTime);
    }
    /// <summary>
    /// Forwards to TracingProxyExtensions.AddTraced so the rest of the assembly registers services
    /// the same way. The constraints require TImplementation to be a class that implements
    /// TService.
    /// </summary>
    internal static void AddTraced<TService, TImplementation>(
        IServiceCollection services,
        ServiceLifetime serviceLifeTime)
        where TService : class
        where TImplementation : class, TService =>
        TracingProxyExtensions.AddTraced<TService, TImplementation>(services, serviceLifeTime);
}
