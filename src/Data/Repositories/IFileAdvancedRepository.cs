/*
 * Declares queries over scanned files and their results. These cover single records by file id,
 * paged lists by scan or storage through QueryOptions, archive children under a scan result,
 * streams of per-file statistics, vulnerabilities and SBOM data, a whole-scan summary, blocked
 * license ids, and a bulk delete of archive scan results. Streaming members return
 * IAsyncEnumerable, so a scan's rows can be read one at a time rather than as a single list.
 */
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Advanced repository for querying file / scan-result data.
/// </summary>
public interface IFileAdvancedRepository
{
    Task<FileWithScanResult> GetFileWithScanResultById(string fileId, CancellationToken cancellationToken = default);

    Task<ArchiveFileWithScanResult> GetArchiveFileWithScanResultById(
        string fileId,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// By-scan and by-storage reads come in matching pairs for top-level files and for archive
    /// files, each taking QueryOptions and returning a PaginatedResult.
    /// </summary>
    Task<PaginatedResult<FileWithScanResult>> GetScanResultsByScanId(
        string scanId,
        QueryOptions queryOptions,
        CancellationToken cancellationToken = default
    );

    Task<PaginatedResult<ArchiveFileWithScanResult>> GetArchiveFilesWithScanResultByScanId(
        string scanId,
        QueryOptions queryOptions,
        CancellationToken cancellationToken = default
    );

    Task<PaginatedResult<FileWithScanResult>> GetScanResultsByStorageId(
        string storageId,
        QueryOptions queryOptions,
        CancellationToken cancellationToken = default
    );

    Task<PaginatedResult<ArchiveFileWithScanResult>> GetArchiveFilesWithScanResultByStorageId(
        string storageId,
        QueryOptions queryOptions,
        CancellationToken cancellationToken = default
    );

    /// <summary>Streams statistics projections for every file in a scan without materializing CoreScanResult blobs.</summary>
    IAsyncEnumerable<FileStatisticsProjection> StreamFileStatisticsProjectionsByScanId(
        string scanId,
        CancellationToken cancellationToken = default
    );

    Task<PaginatedResult<FileAggregateProjection>> GetFilesWithScanFindingsByScanId(
        string scanId,
        QueryOptions queryOptions,
        bool includeChildren = true,
        CancellationToken cancellationToken = default
    );

    IAsyncEnumerable<SbomVulnerability> StreamDistinctVulnerabilitiesByScanId(
        string scanId,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Returns a single ScanSummary for the whole scan rather than per-file data.
    /// </summary>
    Task<ScanSummary> GetScanSummaryByScanId(string scanId, CancellationToken cancellationToken = default);

    IAsyncEnumerable<SbomInfo> StreamSbomInfoByScanId(string scanId, CancellationToken cancellationToken = default);

    Task<List<string>> GetBlockedLicenseIdsByScanId(string scanId, CancellationToken cancellationToken = default);

    /// <summary>Bulk-deletes archive scan results by primary key.</summary>
    Task<int> DeleteArchiveScanResultsByIds(
        IReadOnlyCollection<string> ids,
        CancellationToken cancellationToken = default
    );

    Task<PaginatedResult<ArchiveScanResult>> GetArchiveScanResults(
            string scanId,
            QueryOptions queryOptions,
            CancellationToken cancellationToken = default
        );

    /// <summary>
    /// This count, GetFileScanResult and GetFilesInArchiveResults require a cancellation token,
    /// while every other member here defaults it.
    /// </summary>
    Task<long> CountArchiveScanResults(string scanId, CancellationToken cancellationToken);

    /// <summary>
    /// Takes QueryOptions yet returns a plain List rather than a PaginatedResult, unlike the other
    /// paged reads here.
    /// </summary>
    Task<List<FileBase>> GetFilesByScanId(
        string scanId,
        QueryOptions queryOptions,
        CancellationToken cancellationToken = default
    );

    Task<CoreScanResultRest> GetFileScanResult(string scanResultId, CancellationToken cancellationToken);

    Task<PaginatedResult<CoreScanResultRest>> GetFilesInArchiveResults(
        string scanResultId,
        QueryOptions queryOptions,
        CancellationToken cancellationToken
    );
}
