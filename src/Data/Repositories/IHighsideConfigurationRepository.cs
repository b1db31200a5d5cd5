/*
 * Extends the generic object repository for highside configurations with two lookups that may
 * return null: one by storage id, one by lowside storage name.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

public interface IHighsideConfigurationRepository : IObjectRepository<HighsideConfiguration>
{
    Task<HighsideConfiguration?> GetByStorageId(string storageId, CancellationToken cancellationToken);
    Task<HighsideConfiguration?> GetByLowsideStorageName(string lowsideStorageName, CancellationToken cancellationToken);
}
