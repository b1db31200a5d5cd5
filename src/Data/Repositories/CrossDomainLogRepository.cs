/*
 * Repository for cross-domain log records that builds on the generic Postgres repository. It uses
 * the base class for lookup by transmission id and shares its context factory for a direct update
 * of a record's step, status and exception message.
 */
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

public class CrossDomainLogRepository : PostgresObjectRepository<CrossDomainLog>, ICrossDomainLogRepository
{
    public CrossDomainLogRepository(IDbContextFactory<Contexts.DbContext> contextFactory) : base(contextFactory)
    {
    }

    public Task<CrossDomainLog?> GetByTransmissionId(string transmissionId, CancellationToken cancellationToken = default)
    {
        return GetSingleByPredicate(x => x.TransmissionId == transmissionId, cancellationToken);
    }

    /// <summary>
    /// Sets all three columns in one statement without loading the row. A null exceptionMessage
    /// clears the stored message. Returns false when no row has the transmission id, and updates
    /// all rows if several share it.
    /// </summary>
    public async Task<bool> UpdateStep(string transmissionId, CrossDomainLogStep step, CrossDomainLogStatus status, string? exceptionMessage, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var updated = await context.Set<CrossDomainLog>()
            .Where(x => x.TransmissionId == transmissionId)
            .ExecuteUpdateAsync(s => s
                .SetProperty(x => x.Step, step)
                .SetProperty(x => x.Status, status)
                .SetProperty(x => x.ExceptionMessage, exceptionMessage), cancellationToken);

        return updated > 0;
    }
}
