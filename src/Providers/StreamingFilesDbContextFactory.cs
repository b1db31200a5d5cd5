/*
 * Builds a fresh FilesDbContext on each CreateDbContext call from the injected options plus an
 * ITenantProvider, serving both the streaming factory contract and EF Core's IDbContextFactory.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace Mddso.Common.Providers;

internal sealed class StreamingFilesDbContextFactory(
    IServiceProvider serviceProvider,
    DbContextOptions<FilesDbContext> options) : IStreamingFilesDbContextFactory, IDbContextFactory<FilesDbContext>
{
    public FilesDbContext CreateDbContext()
    {
        // The tenant provider is looked up on every call rather than captured once, so each
        // context gets whatever the service provider yields now.
        var tenantProvider = serviceProvider.GetRequiredService<ITenantProvider>();
        return new FilesDbContext(options, tenantProvider);
    }
}
