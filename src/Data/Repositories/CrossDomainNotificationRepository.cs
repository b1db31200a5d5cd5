/*
 * Repository for cross-domain notifications keyed by storage name. It uses the generic Postgres
 * base for lookup and its context factory for a set-based delete.
 */
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

public class CrossDomainNotificationRepository: PostgresObjectRepository<CrossDomainNotification>, ICrossDomainNotificationRepository
{
    public CrossDomainNotificationRepository(IDbContextFactory<Contexts.DbContext> contextFactory) : base(contextFactory)
    {
    }

    public Task<CrossDomainNotification?> GetByStorageName(string storageName, CancellationToken cancellationToken)
    {
        return GetSingleByPredicate(x => x.StorageName == storageName, cancellationToken);
    }

    /// <summary>
    /// Deletes every notification with the name in one statement, with no entity loaded; true when
    /// at least one row went, false when none matched.
    /// </summary>
    public async Task<bool> DeleteByStorageName(string storageName, CancellationToken cancellationToken)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        
        var result = await context.Set<CrossDomainNotification>()
            .Where(n => n.StorageName == storageName)
            .ExecuteDeleteAsync(cancellationToken);

        return result > 0;
    }
}
