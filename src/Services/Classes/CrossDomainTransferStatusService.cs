/*
 * Keeps the live status of each cross-domain transfer in a cache hash store, with one entry per
 * transmission id that expires four hours after it is written. InitializeStatus writes the
 * starting record. The step, chunk and clone-progress updates all go through UpdateStatus, which
 * reads the current record, applies a `with` copy and writes it back. When no record exists,
 * UpdateStatus only logs a warning, so InitializeStatus must run before any update for that
 * transmission can take effect.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using jalridex.mdss.caching;

namespace Mddso.Common.Services.Classes;

internal class CrossDomainTransferStatusService(
    ICacheServiceFactory cacheServiceFactory,
    ILogger<CrossDomainTransferStatusService> logger) : ICrossDomainTransferStatusService
{
    /// <summary>
    /// Absolute expiration with a four-hour span; every Set in this class passes these same
    /// options.
    /// </summary>
    private static readonly CacheOptions StatusCacheOptions = new()
    {
        ExpirationType = ExpirationType.Absolute,
        ExpirationTimeSpan = TimeSpan.FromHours(StatusExpirationHours)
    };

    private const int StatusExpirationHours = 4;
    private const string KeyPrefix = "cross-domain:transfer:";

    private readonly ICacheHashService _cache = cacheServiceFactory.CreateHashService();

    public async Task InitializeStatus(string transmissionId, CrossDomainTransferStatus status, CancellationToken cancellationToken = default)
    {
        // Preserve clone progress set by concurrent chunk events that may have fired before this point
        var existing = await GetStatus(transmissionId, cancellationToken);
        // Only the clone byte counts carry over from an existing record; every other field comes
        // from the new status.
        var toStore = existing is not null
            ? status with { CloneBytesDone = existing.CloneBytesDone, CloneBytesTotal = existing.CloneBytesTotal }
            : status;

        await _cache.Set(GetKey(transmissionId), toStore, StatusCacheOptions, cancellationToken);
    }

    public Task UpdateStep(string transmissionId, CrossDomainLogStep step, CrossDomainLogStatus stepStatus, string? error = null, CancellationToken cancellationToken = default)
        => UpdateStatus(transmissionId, s => s with { Step = step, StepStatus = stepStatus, Error = error ?? s.Error }, cancellationToken);

    public Task UpdateChunksDone(string transmissionId, long chunksDone, CancellationToken cancellationToken = default)
        => UpdateStatus(transmissionId, s => s with { ChunksDone = chunksDone }, cancellationToken);

    public Task UpdateCloneProgress(string transmissionId, long bytesDone, long bytesTotal, CancellationToken cancellationToken = default)
        => UpdateStatus(transmissionId, s => s with { CloneBytesDone = bytesDone, CloneBytesTotal = bytesTotal }, cancellationToken);

    public Task<CrossDomainTransferStatus?> GetStatus(string transmissionId, CancellationToken cancellationToken = default)
        => _cache.Get<CrossDomainTransferStatus>(GetKey(transmissionId), cancellationToken);

    private async Task UpdateStatus(string transmissionId, Func<CrossDomainTransferStatus, CrossDomainTransferStatus> update, CancellationToken cancellationToken)
    {
        var existing = await GetStatus(transmissionId, cancellationToken);
        if (existing is null)
        {
            logger.LogWarning("No transfer status found for transmission '{TransmissionId}'. Cannot update.", transmissionId);
            return;
        }
        // The record built by the update delegate replaces the whole cached entry under the same
        // key.
        await _cache.Set(GetKey(transmissionId), update(existing), StatusCacheOptions, cancellationToken);
    }

    /// <summary>
    /// For transmission id "abc" the key is "cross-domain:transfer:abc".
    /// </summary>
    private static string GetKey(string transmissionId) => $"{KeyPrefix}{transmissionId}";
}
