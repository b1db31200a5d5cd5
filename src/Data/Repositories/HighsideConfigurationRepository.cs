/*
 * Reads highside configuration rows by an exact match on one column. Each lookup hands a predicate
 * to GetSingleByPredicate from the Postgres repository base, which receives the context factory
 * through the constructor.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;
using DbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Data.Repositories
{
    public class HighsideConfigurationRepository : PostgresObjectRepository<HighsideConfiguration>, IHighsideConfigurationRepository
    {
        public HighsideConfigurationRepository(IDbContextFactory<DbContext> contextFactory) : base(contextFactory)
        {
        }

        public Task<HighsideConfiguration?> GetByStorageId(string storageId, CancellationToken cancellationToken)
        {
            return GetSingleByPredicate(x => x.StorageId == storageId, cancellationToken);
        }

        /// <summary>
        /// Matches on the LowsideStorageName column instead of StorageId, so a record can be found
        /// from the lowside storage name it holds; when no row matches, the caller gets the
        /// nullable result.
        /// </summary>
        public Task<HighsideConfiguration?> GetByLowsideStorageName(string lowsideStorageName, CancellationToken cancellationToken)
        {
            return GetSingleByPredicate(x => x.LowsideStorageName == lowsideStorageName, cancellationToken);
        }
    }
}
