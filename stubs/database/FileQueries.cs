// Stand-in for the maker's database.common package: file filters and sorts, scan projections and the drop of old file partitions.
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdss.database.common;

public sealed class CustomFileFilter
{
    public List<string>? ScanIdFilter { get; set; }
    public List<ProcessingState>? ProcessingStateFilter { get; set; }

    public IQueryable<File> GetFilterDefinition(IQueryable<File> query)
    {
        if (ScanIdFilter is { Count: > 0 } scanIds)
        {
            query = query.Where(f => scanIds.Contains(f.ScanId));
        }

        if (ProcessingStateFilter is { Count: > 0 } states)
        {
            query = query.Where(f => states.Contains(f.ProcessingState));
        }

        return query;
    }
}

public interface ICustomSort<TEntity, TOption>
{
    IQueryable<TEntity> GetSortDefinition(IQueryable<TEntity> query);
}

/// <summary>Files in discovery order (ties by Id), descending only when the first order asks for it.</summary>
public sealed class CustomFileSort(IEnumerable<FileSortOption>? sortOptions, IEnumerable<SortingOrder>? sortingOrders)
    : ICustomSort<File, FileSortOption>
{
    public IQueryable<File> GetSortDefinition(IQueryable<File> query) =>
        sortingOrders?.FirstOrDefault() is { } order && order != SortingOrder.Ascending
            ? query.OrderByDescending(f => f.DiscoveryStarted).ThenByDescending(f => f.Id)
            : query.OrderBy(f => f.DiscoveryStarted).ThenBy(f => f.Id);
}

public sealed record FileEnumerationFilter(int StartIndex, int BatchSize, CustomFileFilter CustomFileFilter, CustomFileSort CustomFileSort)
{
    public int Count => BatchSize;
}

public interface IProjectionHelper<T>
{
    Task<T> BuildProjection(string scanId, DateTime minDate, CancellationToken cancellationToken = default);
}

public interface IDateRangeProjectionHelper<T>
{
    Task<T> BuildProjection(string scanId, DateTime start, DateTime stop, string snapshotId, CancellationToken cancellationToken = default);
}

public sealed record DailyScanStatsProjection(string ScanId, DateTime MinDate, long FileCount);

public sealed record RemediationsStatisticsProjection(string ScanId, string SnapshotId, long RemediatedFileCount);

/// <summary>Files of the scan discovered on or after the date.</summary>
public sealed class DailyScanStatsProjectionHelper(IDbContextFactory<FilesDbContext> contextFactory) : IProjectionHelper<DailyScanStatsProjection>
{
    public async Task<DailyScanStatsProjection> BuildProjection(string scanId, DateTime minDate, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var count = await context.Files.LongCountAsync(f => f.ScanId == scanId && f.DiscoveryStarted >= minDate, cancellationToken);
        return new DailyScanStatsProjection(scanId, minDate, count);
    }
}

/// <summary>Files of the scan with an active remediation action updated within the snapshot's time range.</summary>
public sealed class RemediationsStatisticsProjectionHelper(IDbContextFactory<FilesDbContext> contextFactory)
    : IDateRangeProjectionHelper<RemediationsStatisticsProjection>
{
    public async Task<RemediationsStatisticsProjection> BuildProjection(string scanId, DateTime start, DateTime stop, string snapshotId,
        CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var count = await context.Files.LongCountAsync(f => f.ScanId == scanId && f.ObjectRemediationActions.Any(a =>
            a.ObjectActionState == ObjectActionStates.Active && a.LastUpdated >= start && a.LastUpdated <= stop), cancellationToken);
        return new RemediationsStatisticsProjection(scanId, snapshotId, count);
    }
}

/// <summary>
/// Detaches and drops the monthly partitions of a table whose whole month lies before a date and that hold no rows,
/// in one transaction. Partitions are found by name (TableName_YYYY_MM); the catch-all one is never dropped.
/// </summary>
public abstract class DropPartitionTransaction
{
    protected abstract string TableName { get; set; }
    protected abstract Regex PartitionNameRegex { get; set; }
    protected abstract string InfinitePartitionName { get; set; }

    public Task<int> DropPartition(FilesDbContext context, DateTime olderThanDate, CancellationToken cancellationToken = default) =>
        // A retrying context runs a transaction only as one retriable unit.
        context.Database.CreateExecutionStrategy().ExecuteAsync(() => DropInTransaction(context, olderThanDate, cancellationToken));

    private async Task<int> DropInTransaction(FilesDbContext context, DateTime olderThanDate, CancellationToken cancellationToken)
    {
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
        var partitions = await context.Database.SqlQuery<string>(
                $"SELECT c.relname AS \"Value\" FROM pg_inherits i JOIN pg_class c ON c.oid = i.inhrelid JOIN pg_class p ON p.oid = i.inhparent WHERE p.relname = {TableName}")
            .ToListAsync(cancellationToken);

        var dropped = 0;
        foreach (var partition in partitions.Where(p => p != InfinitePartitionName && PartitionNameRegex.IsMatch(p)))
        {
            var parts = partition.Split('_');
            var monthEnd = new DateTime(int.Parse(parts[^2]), int.Parse(parts[^1]), 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1);
            // The name was matched by the regex, so it is a plain identifier and safe to quote.
            if (monthEnd > olderThanDate
                || await context.Database.SqlQueryRaw<bool>($"SELECT EXISTS (SELECT 1 FROM \"{partition}\") AS \"Value\"").SingleAsync(cancellationToken))
            {
                continue;
            }

            // Detached first: rows of other tables may refer to the partitioned table.
            await context.Database.ExecuteSqlRawAsync($"ALTER TABLE \"{TableName}\" DETACH PARTITION \"{partition}\"", cancellationToken);
            await context.Database.ExecuteSqlRawAsync($"DROP TABLE \"{partition}\"", cancellationToken);
            dropped++;
        }

        await transaction.CommitAsync(cancellationToken);
        return dropped;
    }
}
