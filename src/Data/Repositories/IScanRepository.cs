using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories.Generics;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Repository for Scan entities
/// </summary>
public interface IScanRepository : IObjectRepository<ScanCompositeProjectionSql>
{
    /// <summary>
    /// Get a Scan by their unique identifier
    /// </summary>
    /// <param name="scanId">The Scan ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>The Scan or null if not found</returns>
    new Task<ScanCompositeProjectionSql?> GetById(string scanId, CancellationToken cancellationToken);
    
    /// <summary>
    /// Get a Scan for a storage, repository and scan type (only one scan is stored for each combination)
    /// </summary>
    /// <param name="storageId">The Storage ID</param>
    /// <param name="scanType">The type of scan</param>
    /// <param name="repositoryId">The Repository ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>The first Scan matching the conditions or null if not found</returns>
    Task<ScanCompositeProjectionSql?> GetOneByScanTypeStorageAndRepositoryId(string storageId, ScanType scanType,
        string repositoryId, CancellationToken cancellationToken);
}
