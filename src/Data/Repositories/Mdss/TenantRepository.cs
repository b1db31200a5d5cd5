/*
 * Reads and writes tenant rows through a cross-tenant Entity Framework Core context, creating and
 * disposing a fresh context in each method. Reads use no tracking, so returned tenants are
 * detached and must be handed back to Update to persist edits. The system tenant is simply the
 * tenant with the lowest Id, and HasSystemTenant builds on that lookup.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories.Mdss;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class TenantRepository(IDbContextFactory<CrossTenantCommonDbContext> contextFactory) : ITenantRepository
{
    /// <summary>
    /// GetSystemTenant takes the lowest-Id row of the whole table, so this is true whenever any
    /// tenant exists at all.
    /// </summary>
    public async Task<bool> HasSystemTenant(CancellationToken cancellationToken = default)
    {
        return await GetSystemTenant(cancellationToken) is not null;
    }

    public async Task<Tenant?> GetSystemTenant(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Ascending order picks the lowest Id; with no tenants the result is null.
        return await context.Tenants.AsNoTracking().OrderBy(t => t.Id).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<Tenant?> GetById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Tenants.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
    }

    public async Task<Tenant?> GetByName(string customerName, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // No ordering is applied, so when several tenants share a customer name, which one is
        // returned is left to the database.
        return await context.Tenants.AsNoTracking().FirstOrDefaultAsync(x => x.CustomerName == customerName, cancellationToken);
    }

    public async Task<IEnumerable<Tenant>> GetAll(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Tenants.AsNoTracking().ToListAsync(cancellationToken);
    }

    public async Task<bool> Update(Tenant updatedTenant, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The passed tenant is attached and every column is marked modified, so all its values are
        // written.
        context.Tenants.Update(updatedTenant);
        var changed = await context.SaveChangesAsync(cancellationToken);
        return changed > 0;
    }

    public async Task<bool> Add(Tenant tenant, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        context.Tenants.Add(tenant);
        var changed = await context.SaveChangesAsync(cancellationToken);
        return changed > 0;
    }
    
    public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // ExecuteDeleteAsync sends the delete straight to the database without loading or tracking
        // the tenant, so no SaveChangesAsync is needed; an unknown id deletes nothing and yields
        // false.
        var deletedCount = await context.Tenants.Where(x => x.Id == id).ExecuteDeleteAsync(cancellationToken);
        return deletedCount > 0;
    }
}
