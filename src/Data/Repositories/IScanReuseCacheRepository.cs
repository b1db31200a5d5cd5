using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Maps content hashes to earlier scan results so that files already seen can reuse them. Hash-only
/// placeholder rows claim a hash before its result exists.
/// </summary>
public interface IScanReuseCacheRepository
{
    /// <summary>
    /// Looks up cache entries for the supplied hashes. Missing hashes are simply absent
    /// from the result dictionary. Values with NULL CoreScanResultId are excluded — those
    /// placeholder rows only exist to take ownership of a hash and would otherwise loop us
    /// through the "retry next time" path. Lookup is bulk so callers can group a scan's
    /// cleared hashes into a handful of round-trips.
    /// </summary>
    Task<IReadOnlyDictionary<string, ScanReuseCacheEntry>> GetByHashes(
        IReadOnlyCollection<string> contentHashes,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts a row keyed by content_hash, or updates the existing row with the supplied
    /// CoreScanResultId. No-op if both sides would match (e.g. a duplicate write from a
    /// concurrent scan that won the race a moment earlier).
    /// </summary>
    Task Upsert(
        string contentHash,
        string coreScanResultId,
        DateTime createdAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Populates scan_reuse_file_results for every FileResult in the scan whose HashId has a
    /// cached CoreScanResultId, using a single bulk INSERT...SELECT in the database.
    /// Returns the number of rows inserted.
    /// </summary>
    Task<int> PopulateFileResultsForScan(
        string scanId,
        DateTime createdAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Drops a cache entry. Used when a stale CoreScanResultId fallback fails — the row
    /// is useless, and keeping it would just force every future scan to retry and fail again.
    /// </summary>
    Task Delete(
        string contentHash,
        CancellationToken cancellationToken = default);
}
