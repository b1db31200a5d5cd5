// Stand-in for the maker's database.common package: timing of repository calls and the adaptive batch size of long deletes, logged through Serilog.
using System.Diagnostics;
using Serilog;
using Serilog.Events;

namespace jalridex.mdss.database.common;

public enum LoggerName
{
    Runtime
}

/// <summary>A Serilog message template whose first placeholder is the library name.</summary>
public sealed record TemplateLog(string Template, LoggerName[] Loggers);

public static class TimeMeasure
{
    private const string LibraryName = "database.common";

    public static async Task<T> Measure<T>(TemplateLog log, Func<Task<T>> action, LogEventLevel level = LogEventLevel.Verbose)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            return await action();
        }
        finally
        {
            Log.Write(level, log.Template + " took {ElapsedMilliseconds} ms", LibraryName, stopwatch.ElapsedMilliseconds);
        }
    }
}

/// <summary>
/// Scales the page size towards the target time per batch, within its bounds, and asks for a pause after
/// a batch slower than the delay threshold.
/// </summary>
public sealed class AdaptivePageSizer(int initialPageSize, int minPageSize, int maxPageSize, int targetBatchTimeMs, int delayThresholdMs)
{
    private int _batches;
    private long _rows;
    private long _elapsedMs;

    public int CurrentPageSize { get; private set; } = Math.Clamp(initialPageSize, minPageSize, maxPageSize);

    public TimeSpan RecordBatchResult(int rows, long elapsedMs)
    {
        _batches++;
        _rows += rows;
        _elapsedMs += elapsedMs;
        if (elapsedMs > 0)
        {
            CurrentPageSize = (int)Math.Clamp(CurrentPageSize * (double)targetBatchTimeMs / elapsedMs, minPageSize, maxPageSize);
        }

        return elapsedMs > delayThresholdMs ? TimeSpan.FromMilliseconds(elapsedMs - targetBatchTimeMs) : TimeSpan.Zero;
    }

    public void LogSummary() =>
        Log.Debug("Adaptive batches: {Batches} batches, {Rows} rows in {ElapsedMilliseconds} ms, last page size {PageSize}",
            _batches, _rows, _elapsedMs, CurrentPageSize);
}
