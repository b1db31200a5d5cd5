/*
 * Declares the page-wise readers of one scan's files, results, statistics and SBOM data. Some
 * methods return lists of batch tasks, and others yield rows or pages as they are read.
 */
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Models;

namespace Mddso.Common.Helpers.Files;

/// <summary>
/// Splits a scan's files and results into pages, each fetched by a task that starts at once.
/// </summary>
public interface IFileHelper
{
    /// <summary>
    /// batchSize sets how many files each returned task covers.
    /// </summary>
    Task<List<FileBatchTasks>> GetFileBatchTasks(string scanId, int batchSize, CancellationToken cancellationToken);
    Task<List<FileWithScanResultTasks>> GetFileWithScanResultBatchTasks(string scanId, int batchSize, CancellationToken cancellationToken);
    Task<List<ArchiveFileWithScanResultTasks>> GetArchiveFileWithScanResultTasks(string scanId, int batchSize, CancellationToken cancellationToken);
    Task<List<ArchiveScanResultTasks>> GetArchiveScanResultTasks(string scanId, int batchSize, CancellationToken cancellationToken);
    /// <summary>
    /// Yields statistics rows one at a time instead of splitting them into batch tasks.
    /// </summary>
    IAsyncEnumerable<FileStatisticsProjection> StreamFileStatisticsProjections(string scanId, CancellationToken cancellationToken);
    IAsyncEnumerable<SbomInfo> StreamSbomInfo(string scanId, CancellationToken cancellationToken);
    Task<List<string>> GetBlockedLicenseIds(string scanId, CancellationToken cancellationToken);
    /// <summary>
    /// Each item yielded is a whole page, and pageSize sets its length.
    /// </summary>
    IAsyncEnumerable<List<ArchiveFileWithScanResult>> StreamArchiveFileWithScanResultPages(string scanId, int pageSize, CancellationToken cancellationToken);
}
