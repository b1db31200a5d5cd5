/*
 * Reads, inserts and deletes MdssEvent rows in the CommonDbContext. Each method creates and
 * disposes its own context, so calls share no tracked entities. Queries return detached lists,
 * inserts report success when SaveChangesAsync writes a row, and deletion by Id goes through an
 * extension that receives the tenant provider.
 */
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using DbContext = jalridex.mdss.database.common.CommonDbContext;

namespace Mddso.Common.Data.Repositories.Mdss;

internal sealed class EventsRepository : IEventsRepository
{
    private readonly IDbContextFactory<DbContext> _contextFactory;
    private readonly ITenantProvider _tenantProvider;

    public EventsRepository(IDbContextFactory<DbContext> contextFactory, ITenantProvider tenantProvider)
    {
        _contextFactory = contextFactory;
        _tenantProvider = tenantProvider;
    }

    public async Task<IEnumerable<MdssEvent>> GetAll(CancellationToken cancellationToken = default)
    {
        await using DbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
        // Loads the whole Events set into memory, with no filter or paging.
        return await context.Events.AsNoTracking().ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<MdssEvent>> GetByEventName(string eventName, CancellationToken cancellationToken = default)
    {
        await using DbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
        // Matches EventName exactly; an unknown name gives an empty list, not null.
        return await context.Events.AsNoTracking().Where(e => e.EventName == eventName).ToListAsync(cancellationToken);
    }

    public async Task<bool> Add(MdssEvent mdssEvent, CancellationToken cancellationToken = default)
    {
        await using DbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
        context.Events.Add(mdssEvent);
        int result = await context.SaveChangesAsync(cancellationToken);
        return result > 0;
    }

    public async Task<bool> AddRange(IEnumerable<MdssEvent> mdssEvents, CancellationToken cancellationToken = default)
    {
        await using DbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
        context.Events.AddRange(mdssEvents);
        // An empty sequence saves nothing, so the result is false.
        int result = await context.SaveChangesAsync(cancellationToken);
        return result > 0;
    }

    public async Task<MdssEvent?> GetById(string id, CancellationToken cancellationToken = default)
    {
        await using DbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
        // A fresh context means FindAsync goes to the database; it returns null when no event has
        // this id, as the nullable return type allows.
        return await context.Events.FindAsync(new object[] { id }, cancellationToken: cancellationToken);
    }

    public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        await using DbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);

        int results = await context.Events.Where(e => e.Id == id).ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        // False when no event with this id was removed.
        return results > 0;
    }
}
