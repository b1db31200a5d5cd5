namespace Mddso.Common.Telemetry;

using System.Threading;
using System.Threading.Tasks;
using Serilog;

/// <summary>
/// Background-refresh cache for <see cref="InventorySnapshot"/>. <see cref="Current"/> returns the
/// last-known value and fires a fire-and-forget refresh (<see cref="TtlMs"/>-gated) if stale; only one
/// refresh runs at a time, so callers never wait on the source.
/// </summary>
public sealed class InventorySnapshotCache
{
    private static readonly long TtlMs = (long)TimeSpan.FromSeconds(TelemetryConstants.InventorySnapshotTtlSeconds).TotalMilliseconds;

    private readonly IInventorySnapshotSource _source;
    /// <summary>
    /// Null until the first refresh completes, so early callers of Current can get null.
    /// </summary>
    private volatile InventorySnapshot _snapshot;
    /// <summary>
    /// Starts at zero, so the first read counts as stale once TickCount64 passes the TTL.
    /// TickCount64 is milliseconds since boot, so with a 30000 ms TTL that is 30 s after boot.
    /// </summary>
    private long _lastRefreshTicks;
    private int _refreshing;

    public InventorySnapshotCache(IInventorySnapshotSource source)
    {
        _source = source;
    }

    public InventorySnapshot Current
    {
        get
        {
            TriggerRefreshIfStale();
            return _snapshot;
        }
    }

    private void TriggerRefreshIfStale()
    {
        // Uses monotonic milliseconds, so wall-clock changes never affect staleness. For example,
        // 45000 - 10000 = 35000 ms is at least the TTL, so a refresh starts.
        if (Environment.TickCount64 - Interlocked.Read(ref _lastRefreshTicks) < TtlMs)
        {
            return;
        }

        // Only the caller that flips 0→1 starts a refresh; concurrent callers return the old
        // snapshot without waiting.
        if (Interlocked.CompareExchange(ref _refreshing, 1, 0) != 0)
        {
            return;
        }

#pragma warning disable CS4014
        // Not awaited, so Current stays non-blocking; RefreshAsync handles its own exceptions.
        Task.Run(RefreshAsync);
#pragma warning restore CS4014
    }

    private async Task RefreshAsync()
    {
        try
        {
            _snapshot = await _source.Gather(CancellationToken.None);
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "Telemetry inventory snapshot refresh failed; keeping last-known values.");
        }
        finally
        {
            // Stamped even on failure, so a failing source is retried at most once per TTL rather
            // than on every read.
            Interlocked.Exchange(ref _lastRefreshTicks, Environment.TickCount64);
            // Cleared last, after the timestamp, so a new refresh cannot start before the TTL
            // restarts.
            Interlocked.Exchange(ref _refreshing, 0);
        }
    }
}
