using Mddso.Common.Data.Entities.ExtendedEntities;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Helpers;

/// <summary>
/// Loads every file of a scan, page by page, for a remediation of type T.
/// </summary>
public interface IRemediationHelper<T>
{
    Task<List<File>> FetchAllFiles(string scanId, CancellationToken cancellationToken);
    Task<List<FileWithScanResult>> FetchAllFilesWithScanResult(string scanId, CancellationToken cancellationToken);
}
