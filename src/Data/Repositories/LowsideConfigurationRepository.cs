/*
 * Reads lowside configuration rows through the generic Postgres repository base and changes their
 * Valid flag in place. Lookups go through GetSingleByPredicate, while SetValidity uses the base
 * class's context factory to open its own short-lived context.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;
using DbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Data.Repositories
{
    public class LowsideConfigurationRepository : PostgresObjectRepository<LowsideConfiguration>, ILowsideConfigurationRepository
    {
        public LowsideConfigurationRepository(IDbContextFactory<DbContext> contextFactory) : base(contextFactory) { }

        public Task<LowsideConfiguration?> GetByStorageId(string storageId, CancellationToken cancellationToken) =>
            GetSingleByPredicate(x => x.StorageId == storageId, cancellationToken);

        public async Task<bool> SetValidity(string configurationId, bool validity, CancellationToken cancellationToken)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            // Writes Valid with a single UPDATE filtered by Id, without loading the row first;
            // false means no configuration had that id.
            var updated = await context.Set<LowsideConfiguration>()
                .Where(x => x.Id == configurationId)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.Valid, validity), cancellationToken);

            return updated > 0;
        }
    }
}
