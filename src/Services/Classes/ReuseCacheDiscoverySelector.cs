/*
 * Removes from a scan's discovery list the objects whose content hash has a recent cached scan
 * result, and records each of them as an already completed, skipped File row. Objects are grouped
 * by usable hash and the cache is queried once for all hashes. An entry younger than
 * daysBeforeRescan whose result still exists produces one row per matching object. Every object
 * without a reused result is returned for normal discovery, in its original order.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.database.common;
using System.Text.Json.Nodes;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Services.Classes;

public class ReuseCacheDiscoverySelector : IFileDiscoverySelector
{
    private const short ProgressMax = 100;
    /// <summary>
    /// Placeholder for the timestamps of stages that a skipped file never goes through.
    /// </summary>
    private static readonly DateTime SkipDateTime = DateTime.MaxValue;

    private readonly IScanRepository _scanRepository;
    private readonly IScanReuseCacheRepository _reuseCacheRepository;
    private readonly ICoreScanResultRepository _coreScanResultRepository;
    private readonly IFileRepository _fileRepository;
    private readonly ILogger<ReuseCacheDiscoverySelector> _logger;

    public ReuseCacheDiscoverySelector(IScanRepository scanRepository,
        IScanReuseCacheRepository reuseCacheRepository,
        ICoreScanResultRepository coreScanResultRepository,
        IFileRepository fileRepository,
        ILogger<ReuseCacheDiscoverySelector> logger)
    {
        _scanRepository = scanRepository;
        _reuseCacheRepository = reuseCacheRepository;
        _coreScanResultRepository = coreScanResultRepository;
        _fileRepository = fileRepository;
        _logger = logger;
    }

    public async Task<List<ObjectDiscoveryFinishedEvent>> SelectFilesForDiscovery(List<ObjectDiscoveryFinishedEvent> filesInCurrentScan,
        string scanId, int daysBeforeRescan, CancellationToken cancellationToken = default)
    {
        // Objects with a missing or malformed hash never enter this map, so they always go back to
        // discovery; objects sharing a hash share one list.
        var objectsByHash = filesInCurrentScan
            .Where(f => IsUsableHash(f.ObjectInformation.Hash))
            .GroupBy(f => f.ObjectInformation.Hash)
            .ToDictionary(g => g.Key, g => g.ToList());

        if (objectsByHash.Count == 0)
        {
            return filesInCurrentScan;
        }

        var cached = await _reuseCacheRepository.GetByHashes([.. objectsByHash.Keys], cancellationToken);
        if (cached.Count == 0)
        {
            return filesInCurrentScan;
        }

        // Loaded only after a cache hit; if the scan is missing, this throws rather than writing
        // rows without a storage or tenant.
        var currentScan = await _scanRepository.GetById(scanId, cancellationToken)
            ?? throw new InvalidOperationException($"Scan with id {scanId} not found!");

        var reused = new HashSet<ObjectDiscoveryFinishedEvent>();
        foreach (var (hash, entry) in cached)
        {
            // Days counts whole days, truncated. With daysBeforeRescan 3, an entry 2 days 23 hours
            // old gives 2 and is reused, while one exactly 3 days old is passed over so its
            // objects are rescanned. Expired entries stay in the cache.
            var age = DateTime.UtcNow.Subtract(entry.CreatedAt).Days;
            if (age >= daysBeforeRescan)
                continue;

            var result = await _coreScanResultRepository.GetById(entry.CoreScanResultId, cancellationToken);
            // A cache entry that points at a missing result is deleted so later lookups stop
            // finding it; its objects go back to discovery.
            if (result == null)
            {
                await _reuseCacheRepository.Delete(hash, cancellationToken);
                continue;
            }

            // The indexer needs every returned hash to be one of the requested keys, matched
            // exactly.
            foreach (var discoveredObject in objectsByHash[hash])
            {
                var skipped = BuildSkippedFile(discoveredObject, scanId, currentScan, result);
                await _fileRepository.AddFile(skipped, cancellationToken);
                reused.Add(discoveredObject);
            }
        }

        if (reused.Count == 0)
        {
            return filesInCurrentScan;
        }

        _logger.LogInformation(
            "Reused {ReusedCount} of {TotalCount} discovered objects from the scan-reuse cache for scan {ScanId}.",
            reused.Count, filesInCurrentScan.Count, scanId);

        // Filters by the event type's own equality and keeps the order of the input list.
        return [.. filesInCurrentScan.Where(f => !reused.Contains(f))];
    }

    /// <summary>
    /// Accepts hashes of 40 or 64 characters, optionally prefixed with "sha256:".
    /// </summary>
    private static bool IsUsableHash(string? hash)
    {
        if (string.IsNullOrWhiteSpace(hash))
            return false;

        // The prefix check ignores case, and only the remaining length is tested, not whether the
        // characters are hex; "sha256:" followed by 64 characters leaves 64 and is accepted.
        var normalized = hash.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase)
            ? hash["sha256:".Length..]
            : hash;

        return normalized.Length is HashHexLengths.Sha1 or HashHexLengths.Sha256;
    }

    /// <summary>
    /// Builds the completed File row written for a reused object, carrying the
    /// cached result and identity, flagged as skipped.
    /// </summary>
    internal static File BuildSkippedFile(ObjectDiscoveryFinishedEvent discoveredObject, string scanId,
        ScanCompositeProjectionSql currentScan, CoreScanResult result)
    {
        // Creation, discovery start and scan completion all share this one timestamp, so they
        // match exactly.
        var now = DateTime.UtcNow;
        var objectInformation = discoveredObject.ObjectInformation;

        // DiscoveryStartedDaySec is the Unix time of that UTC day's midnight, so 10:30 UTC and
        // 00:00 UTC on the same day give the same value, a multiple of 86400. Progress is full and
        // the state is Completed because the cached result stands in for upload and scan.
        return new File
        {
            Id = Guid.NewGuid().ToString(),
            ScanId = scanId,
            StorageId = currentScan.StorageId ?? string.Empty,
            Name = objectInformation.Name,
            Path = objectInformation.Path,
            Hash = objectInformation.Hash,
            ObjectStorageMetadata = objectInformation.ObjectStorageMetadata,
            Size = objectInformation.Size,
            LastModified = objectInformation.LastModified,
            StorageLocation = objectInformation.StorageLocation ?? string.Empty,
            PathForDisplay = objectInformation.PathForDisplay ?? objectInformation.Path,
            ObjectIdentityId = result.ObjectIdentityId,
            ObjectIdentityHash = result.ObjectIdentityHash,
            ScanResultId = result.Id,
            ProgressUpload = ProgressMax,
            ProgressScan = ProgressMax,
            ProcessingState = ProcessingState.Completed,
            Created = now,
            DiscoveryStarted = now,
            DiscoveryStartedDaySec = new DateTimeOffset(now.Date, TimeSpan.Zero).ToUnixTimeSeconds(),
            ScanCompletedTime = now,
            SkippedScan = true,
            StreamingStartedTime = SkipDateTime,
            StreamingCompletedTime = SkipDateTime,
            ProcessingFailedTime = SkipDateTime,
            ProcessingRetryCount = 0,
            ProcessingTimeSpanMs = 0,
            StreamingTimeSpanMs = 0,
            TenantId = currentScan.TenantId,
        };
    }
}
