/*
 * Extends the generic object repository for lowside configurations with a nullable lookup by
 * storage id and a call that sets a configuration's validity flag and returns a bool.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

public interface ILowsideConfigurationRepository : IObjectRepository<LowsideConfiguration>
{
    Task<LowsideConfiguration?> GetByStorageId(string storageId, CancellationToken cancellationToken);
    Task<bool> SetValidity(string configurationId, bool validity, CancellationToken cancellationToken);
}
