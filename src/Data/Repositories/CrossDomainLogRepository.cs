using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

public class CrossDomainLogRepository : PostgresObjectRepository<CrossDomainLog>, ICrossDomainLogRepository
{
    public CrossDomainLogRepository(IDbContextFactory<Contexts.DbContext> contextFactory) : base(contextFactory)
    {
    }

    /// <summary>
    /// Single lookup by transmission id; null when no log matches.
    /// </summary>
    public Task<CrossDomainLog?> GetByTransmissionId(string transmissionId, CancellationToken cancellationToken = default)
    {
        return GetSingleByPredicate(x => x.TransmissionId == transmissionId, cancellationToken);
    }
}
