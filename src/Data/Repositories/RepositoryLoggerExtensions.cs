using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Data.Repositories;

/// <summary>
///     Diagnostic logging extensions for repository query results.
///     All diagnostic logging is gated behind <c>IsEnabled(LogLevel.Debug)</c>
///     so there is zero overhead in production.
/// </summary>
internal static class RepositoryLoggerExtensions
{
    /// <summary>
    ///     Result count threshold above which a warning is logged,
    ///     indicating a possible unbounded query for non-paginated methods.
    /// </summary>
    private const int UnboundedQueryWarningThreshold = 10_000;

    /// <summary>
    ///     Logs query result metadata when Debug logging is enabled.
    /// </summary>
    /// <param name="logger">The logger instance (from DI).</param>
    /// <param name="itemCount">Number of items returned by the query.</param>
    /// <param name="isPaginated">Whether the method supports pagination.</param>
    /// <param name="details">Optional additional details string.</param>
    /// <param name="caller">Calling method name (captured automatically).</param>
    internal static void LogQueryDiagnostics(
        this ILogger logger,
        int itemCount,
        bool isPaginated,
        Func<string>? details = null,
        [CallerMemberName] string caller = "")
    {
        // Returning early also skips the warning branch, so projects above the threshold are never
        // reported unless Debug is enabled.
        if (!logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        // The details callback is invoked only past the Debug check, so any cost of building the
        // string is paid only when diagnostics are on.
        string detailsStr = details != null ? $" ({details()})" : "";

        // Strictly greater than: exactly 10,000 items is still logged at Debug, 10,001 raises the
        // warning.
        if (itemCount > UnboundedQueryWarningThreshold)
        {
            // GetTotalMemory(false) reads the current heap size without forcing a collection;
            // dividing by 1024 twice gives megabytes, e.g. 52,428,800 bytes logs as 50.00 MB.
            logger.LogWarning(
                "[DIAG] {Method}: loaded {ItemCount} items — exceeds threshold of {Threshold}. " +
                "Possible unbounded query (paginated: {IsPaginated}){Details}. " +
                "GC memory: {GcMemoryMb:F2} MB",
                caller, itemCount, UnboundedQueryWarningThreshold,
                isPaginated, detailsStr, GC.GetTotalMemory(false) / 1024.0 / 1024.0);
        }
        else
        {
            logger.LogDebug(
                "[DIAG] {Method}: {ItemCount} items (paginated: {IsPaginated}){Details}. " +
                "GC memory: {GcMemoryMb:F2} MB",
                caller, itemCount, isPaginated, detailsStr,
                GC.GetTotalMemory(false) / 1024.0 / 1024.0);
        }
    }
}
