using jalridex.mdcs.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MddsoDbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Tests.Data.Repositories;

/// <summary>
/// Repositories as the host resolves them from AddPostgresDbServices (DataServices), for one fresh tenant set
/// on the calling test's flow.
/// </summary>
internal sealed class RepositoryHost
{
    private readonly IServiceProvider _services;

    private RepositoryHost(IServiceProvider services) => _services = services;

    /// <summary>Not async, so the tenant it sets stays on the caller's flow.</summary>
    public static Task<RepositoryHost> ForNewTenantAsync()
    {
        TenantProvider.SetCurrentTenant($"tenant-{Guid.NewGuid():N}");
        return CreateAsync();
    }

    private static async Task<RepositoryHost> CreateAsync() => new(await DataServices.CreateAsync());

    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    public MddsoDbContext Context() => Get<IDbContextFactory<MddsoDbContext>>().CreateDbContext();

    public static string NewId() => Guid.NewGuid().ToString("N");
}
