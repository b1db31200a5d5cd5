/*
 * Keeps a pointer from each file content hash to an earlier scan result so that files with
 * matching content can reuse it. Lookups fetch many hashes in one query, and single entries are
 * replaced with retries. After a scan, one SQL statement copies every eligible file hash of that
 * scan into the table and overwrites older pointers. Each method opens and disposes its own
 * context from the factory, so no state is held between calls.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Mddso.Common.Constants;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Polly;
using DbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Data.Repositories;

public class ScanReuseCacheRepository : IScanReuseCacheRepository
{
    private readonly IDbContextFactory<DbContext> _contextFactory;
    private readonly ILogger<ScanReuseCacheRepository> _logger;

    public ScanReuseCacheRepository(IDbContextFactory<DbContext> contextFactory, ILogger<ScanReuseCacheRepository> logger)
    {
        _contextFactory = contextFactory;
        _logger = logger;
    }

    public async Task<IReadOnlyDictionary<string, ScanReuseCacheEntry>> GetByHashes(IReadOnlyCollection<string> contentHashes, CancellationToken cancellationToken = default)
    {
        // Returns before opening a context, so an empty input costs no database round trip.
        if (contentHashes.Count == 0)
        {
            return new Dictionary<string, ScanReuseCacheEntry>();
        }

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Contains over the hash collection becomes a single SQL membership test, so all requested
        // hashes come back in one query.
        var entries = await context.ScanReuseCache
            .AsNoTracking()
            .Where(e => contentHashes.Contains(e.ContentHash))
            .ToListAsync(cancellationToken);
        // ContentHash is unique per tenant and the tenant filter limits the rows to the caller's
        // tenant, so each hash has at most one row and the dictionary keys are unique.
        return entries.ToDictionary(e => e.ContentHash);
    }

    public async Task Upsert(string contentHash, string coreScanResultId, DateTime createdAt, CancellationToken cancellationToken = default)
    {
        // The pipeline is built on each call. Only DbUpdateException is retried, up to five times
        // after the first try, with exponential backoff starting at 20 ms, capped at 150 ms and
        // randomised by jitter. When the last attempt fails, the exception reaches the caller.
        var pipeline = new ResiliencePipelineBuilder().AddRetry(new Polly.Retry.RetryStrategyOptions
        {
            ShouldHandle = new PredicateBuilder().Handle<DbUpdateException>(),
            MaxRetryAttempts = 5,
            BackoffType = DelayBackoffType.Exponential,
            UseJitter = true,
            Delay = TimeSpan.FromMilliseconds(20),
            MaxDelay = TimeSpan.FromMilliseconds(150),
            OnRetry = args =>
            {
                _logger.LogWarning(args.Outcome.Exception, "DB exception ({ExceptionType}) upserting reuse-cache entry {ContentHash}; retry {RetryCount} after {Delay}ms",
                    args.Outcome.Exception?.GetType().Name, contentHash, args.AttemptNumber, args.RetryDelay.TotalMilliseconds);
                return default;
            }
        }).Build();

        await pipeline.ExecuteAsync(async ct =>
        {
            // Each attempt gets a fresh context, so entities still tracked after a failed
            // SaveChanges do not carry into the retry.
            await using var context = await _contextFactory.CreateDbContextAsync(ct);
            // The delete runs at once, apart from SaveChanges. If another writer inserts the same
            // hash in between, the insert can fail with DbUpdateException, and the retry then
            // deletes again.
            await context.ScanReuseCache
                .Where(e => e.ContentHash == contentHash)
                .ExecuteDeleteAsync(ct);
            context.ScanReuseCache.Add(new ScanReuseCacheEntry
            {
                ContentHash = contentHash,
                CoreScanResultId = coreScanResultId,
                CreatedAt = createdAt
            });
            await context.SaveChangesAsync(ct);
        }, cancellationToken);
    }

    public async Task<int> PopulateFileResultsForScan(string scanId, DateTime createdAt, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // One content hash ↔ one CoreScanResult.id. ON CONFLICT overwrites the pointer with the
        // freshly scanned one. SkippedScan=true rows are excluded.
        return await context.Database.ExecuteSqlInterpolatedAsync($@"INSERT INTO mddso_scan_reuse_cache (""ContentHash"", ""CoreScanResultId"", ""CreatedAt"", ""TenantId"")
SELECT DISTINCT ON (f.""Hash"") f.""Hash"", f.""ScanResultId"", {createdAt}, f.""TenantId""
FROM files f
WHERE f.""ScanId"" = {scanId}
  AND f.""ScanResultId"" IS NOT NULL
  AND f.""SkippedScan"" = false
  -- sha256 or sha1 only; sha1 collision risk accepted (Nexus exposes only sha1).
  AND length(CASE WHEN f.""Hash"" LIKE 'sha256:%' THEN substring(f.""Hash"" FROM 8) ELSE f.""Hash"" END) IN ({HashHexLengths.Sha1}, {HashHexLengths.Sha256})
ORDER BY f.""Hash""
ON CONFLICT (""TenantId"", ""ContentHash"") DO UPDATE
  SET ""CoreScanResultId"" = EXCLUDED.""CoreScanResultId"", ""CreatedAt"" = EXCLUDED.""CreatedAt""",
            cancellationToken);
    }

    /// <summary>
    /// Removes the row for that hash; when no row matches, the call succeeds and changes nothing.
    /// </summary>
    public async Task Delete(string contentHash, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        await context.ScanReuseCache
            .Where(e => e.ContentHash == contentHash)
            .ExecuteDeleteAsync(cancellationToken);
    }
}
