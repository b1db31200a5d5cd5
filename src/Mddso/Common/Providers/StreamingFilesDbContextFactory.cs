/*
 * Builds a FilesDbContext on each request, combining the fixed options with an ITenantProvider
 * looked up at creation time.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace Mddso.Common.Providers;

internal sealed class StreamingFilesDbContextFactory(
    IServiceProvider serviceProvider,
    DbContextOptions<FilesDbContext> options)
    : IStreamingFilesDbContextFactory, IDbContextFactory<FilesDbContext>
{
    public FilesDbContext CreateDbContext()
    {
        // The tenant provider is resolved on every call rather than in the constructor, and this
        // throws if none is registered.
        var tenantProvider = serviceProvider.GetRequiredService<ITenantProvider>();
        return new FilesDbContext(options, tenantProvider);
    }
}
