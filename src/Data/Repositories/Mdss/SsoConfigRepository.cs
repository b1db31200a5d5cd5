/*
 * Reads and writes single sign-on configuration rows through Entity Framework Core, creating and
 * disposing a fresh context from the factory in each method. Reads use no tracking. Where one row
 * is picked, the one with the highest Id wins. Writes report whether any row was saved.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories.Mdss;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class SsoConfigRepository(IDbContextFactory<CommonDbContext> contextFactory) : ISsoConfigRepository
{
    /// <summary>
    /// With several configs stored, the highest Id is returned; an empty table gives null.
    /// </summary>
    public async Task<SsoConfig?> GetFirst(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.SsoConfig.AsNoTracking().OrderByDescending(c => c.Id).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<IEnumerable<SsoConfig>> GetAll(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.SsoConfig.AsNoTracking().OrderByDescending(c => c.Id).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// A null provider or type skips that filter, so both null acts like GetFirst. With a provider
    /// given and type null, the highest-Id config for that provider of any type comes back.
    /// </summary>
    public async Task<SsoConfig?> GetByFilter(
        SingleSignOnProvider? provider,
        SingleSignOnType? type,
        CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var queryable = context.SsoConfig.AsNoTracking().AsQueryable();
        if (provider is not null)
            queryable = queryable.Where(c => c.SsoProvider == provider);
        if (type is not null)
            queryable = queryable.Where(c => c.SsoType == type);
        return await queryable.OrderByDescending(c => c.Id).FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// The passed object is attached and all its columns are marked modified; true means
    /// SaveChangesAsync reported at least one affected row.
    /// </summary>
    public async Task<bool> Update(SsoConfig updatedSsoConfig, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        context.SsoConfig.Update(updatedSsoConfig);
        var changed = await context.SaveChangesAsync(cancellationToken);
        return changed > 0;
    }

    public async Task<bool> Add(SsoConfig ssoConfig, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        context.SsoConfig.Add(ssoConfig);
        var changed = await context.SaveChangesAsync(cancellationToken);
        return changed > 0;
    }
}
