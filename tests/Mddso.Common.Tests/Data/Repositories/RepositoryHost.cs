using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Npgsql;
using MddsoDbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Tests.Data.Repositories;

/// <summary>
/// Builds repositories over the test database for one fresh tenant, with what the host's container would hand
/// them: the context factories, the tenant provider and loggers. All contexts share the test database's data source.
/// </summary>
internal sealed class RepositoryHost
{
    private readonly IServiceProvider _services;

    private RepositoryHost(FixedTenant tenant)
    {
        Tenant = tenant;
        _services = new ServiceCollection()
            .AddSingleton<ITenantProvider>(tenant)
            .AddSingleton<IDbContextFactory<MddsoDbContext>>(new Factory<MddsoDbContext>(o => new MddsoDbContext(o, tenant)))
            .AddSingleton<IDbContextFactory<CommonDbContext>>(new Factory<CommonDbContext>(o => new CommonDbContext(o, tenant)))
            .AddSingleton(typeof(ILogger<>), typeof(NullLogger<>))
            .AddTransient<IGlobalLabelKeysRepository, GlobalLabelKeysRepository>()
            .BuildServiceProvider();
    }

    public FixedTenant Tenant { get; }

    public static async Task<RepositoryHost> ForNewTenantAsync()
    {
        await TestDatabase.EnsureReadyAsync();
        return new RepositoryHost(new FixedTenant($"tenant-{Guid.NewGuid():N}"));
    }

    public T Create<T>() => ActivatorUtilities.CreateInstance<T>(_services);

    /// <summary>The workflow repository as the host registers it: behind the default-workflow decorator.</summary>
    public IWorkflowRepository CreateDecoratedWorkflowRepository() => (IWorkflowRepository)Activator.CreateInstance(
        typeof(IWorkflowRepository).Assembly.GetType("Mddso.Common.Data.Repositories.DefaultWorkflowRepositoryDecorator")!,
        Create<WorkflowRepository>())!;

    public MddsoDbContext Context() => _services.GetRequiredService<IDbContextFactory<MddsoDbContext>>().CreateDbContext();

    public static string NewId() => Guid.NewGuid().ToString("N");

    private sealed class Factory<TContext>(Func<DbContextOptions<TContext>, TContext> create) : IDbContextFactory<TContext>
        where TContext : Microsoft.EntityFrameworkCore.DbContext
    {
        public TContext CreateDbContext() => create(new DbContextOptionsBuilder<TContext>().UseNpgsql(TestDatabase.DataSource.Value).Options);
    }
}
