/*
 * Reads and writes file records through Entity Framework Core, handing out a fresh database
 * context from the factory for each call and disposing it when that call or enumeration ends.
 * Lookups use no-tracking queries and load the scan result, its engine information and the
 * remediation actions with split queries. The two page enumerators walk rows in (DiscoveryStarted,
 * Id) order with a keyset cursor carried between loop passes. The paged listing first selects one
 * page of ids and then loads the full rows for those ids. Updates and deletes run as set-based
 * statements scoped through the tenant provider, and statistics are delegated to projection
 * helpers.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Mddso.Common.Data.Repositories.Mdss;
using System.Linq.Expressions;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using File = jalridex.mdss.database.common.File;
using Serilog;
using Serilog.Events;

namespace Mddso.Common.Data.Repositories.Mdss;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal class FileRepository : IFileRepository
{
    /// <summary>
    /// Each method takes its own short-lived context from this factory, so the repository holds no
    /// context and two calls never share one.
    /// </summary>
    private readonly IDbContextFactory<FilesDbContext> contextFactory;
    /// <summary>
    /// Used only by GetDailyScanStatsProjection, which times and returns what this helper builds.
    /// </summary>
    private readonly IProjectionHelper<DailyScanStatsProjection> dailyScanStatsProjectionHelper;
    /// <summary>
    /// Used only by ComputeRemediationsStatisticsProjection, which hands it the scan, snapshot and
    /// UTC window.
    /// </summary>
    private readonly IDateRangeProjectionHelper<RemediationsStatisticsProjection> remediationsStatisticsProjectionHelper;
    /// <summary>
    /// Passed to the audited update and tenant delete extensions, so the Update, DeletePaginated
    /// and upload-progress methods run through it.
    /// </summary>
    private readonly ITenantProvider tenantProvider;
    

    public FileRepository(IDbContextFactory<FilesDbContext> contextFactory, IProjectionHelper<DailyScanStatsProjection> dailyScanStatsProjectionHelper, IDateRangeProjectionHelper<RemediationsStatisticsProjection> remediationsStatisticsProjectionHelper, ITenantProvider tenantProvider)
    {
        this.contextFactory = contextFactory;
        this.dailyScanStatsProjectionHelper = dailyScanStatsProjectionHelper;
        this.remediationsStatisticsProjectionHelper = remediationsStatisticsProjectionHelper;
        this.tenantProvider = tenantProvider;
    }

    public async Task<IEnumerable<File>> GetAllPagedFilteredAndSorted(FileEnumerationFilter fileEnumerationFilter, bool includeFileVersions = false, CancellationToken cancellationToken = default)
    {
        // The context is created outside the timed block and disposed in the finally clause, so it
        // is released on success, on an empty page and on exceptions alike.
        FilesDbContext objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        try
        {
            return await TimeMeasure.Measure(new TemplateLog("({libraryName}) FileRepository.GetAllPagedFilteredAndSorted startIndex: " + fileEnumerationFilter.StartIndex + ", count: " + fileEnumerationFilter.Count, [LoggerName.Runtime]), async () =>
            {
                // Build the base query once
                var filterSort = await TimeMeasure.Measure(new TemplateLog("({libraryName}) FileRepository.GetAllPagedFilteredAndSorted.QueryBuilding", [LoggerName.Runtime]), () =>
                {
                    // Filter and sort are composed on one no-tracking query; nothing runs against
                    // the database until the id list below is materialised.
                    var baseQuery = objectDbContext.Files.AsNoTracking();
                    IQueryable<File> filterQuery = fileEnumerationFilter.CustomFileFilter.GetFilterDefinition(baseQuery);
                    // The sort object is cast to its typed interface to get the ordered query, so
                    // a sort object that does not implement ICustomSort<File, FileSortOption>
                    // throws InvalidCastException here.
                    return Task.FromResult(((ICustomSort<File, FileSortOption>)fileEnumerationFilter.CustomFileSort).GetSortDefinition(filterQuery));
                });

                // Fetch IDs using the SHARED query - filters applied once, not twice
                var fileIds = await TimeMeasure.Measure(new TemplateLog("({libraryName}) FileRepository.GetAllPagedFilteredAndSorted.QueryExecution startIndex: " + fileEnumerationFilter.StartIndex + ", count: " + fileEnumerationFilter.Count, [LoggerName.Runtime]), async () => await filterSort
                    .Skip(fileEnumerationFilter.StartIndex)
                    .Take(fileEnumerationFilter.Count)
                    .Select(f => f.Id)
                    .ToListAsync(cancellationToken));

                // Early return for empty page - avoids unnecessary full-entity query
                if (fileIds.Count == 0)
                {
                    // A new empty list is returned, so callers get an empty sequence rather than
                    // null when StartIndex is past the last row or Count is 0.
                    return new List<File>();
                }

                // Fetch full entities by ID with includes - much faster than full-table sort + filter pipeline
                return await FetchFilesWithIncludes(objectDbContext, fileIds, includeFileVersions, cancellationToken);
            }, LogEventLevel.Debug);
        }
        finally
        {
            await objectDbContext.DisposeAsync();
        }
    }

    /// <summary>
    /// Loads the full rows for an already ordered list of ids and returns them in that same order.
    /// For example, ids [c, a, b] may come back from the database as a, b, c and are reordered to
    /// c, a, b.
    /// </summary>
    private static async Task<List<File>> FetchFilesWithIncludes(
        FilesDbContext objectDbContext,
        List<string> fileIds,
        bool includeFileVersions,
        CancellationToken cancellationToken)
    {
        // Doubled braces leave a literal {libraryName} placeholder in the interpolated text, while
        // the count is filled in directly.
        var measureLog = new TemplateLog($"({{libraryName}}) FileRepository.FetchFilesWithIncludes count: {fileIds.Count}", [LoggerName.Runtime]);

        // Fetch entities by ID with split queries to eliminate the Cartesian explosion.
        // With AsSplitQuery, EF Core issues one SQL per navigation rather than a single JOIN,
        // which prevents row multiplication (e.g. 500 files × 2 versions = 1000 rows, now just 500).
        var query = objectDbContext.Files
            .AsNoTracking()
            .Where(f => fileIds.Contains(f.Id))
            .Include(x => x.ScanResult)
            .Include(x => x.ObjectRemediationActions)
            .Include(x => x.ScanResult != null ? x.ScanResult.CoreEnginesInformation : null)
            as IQueryable<File>;

        // Versions are joined only on request, and with the split query below they come back in
        // their own SQL statement.
        if (includeFileVersions)
        {
            query = query.Include(x => x.Versions);
        }

        // The query runs inside the timing wrapper, so the logged time covers every split
        // statement issued for this batch.
        var files = await TimeMeasure.Measure(measureLog, async () =>
            await query.AsSplitQuery().ToListAsync(cancellationToken));

        // Restore original sort order — SQL WHERE id = ANY does not guarantee preserving input array order
        var idOrder = fileIds.Select((id, index) => (id, index)).ToDictionary(x => x.id, x => x.index);
        // Each id maps to its position in the input list, and OrderBy sorts by that position. A
        // row whose id is not in the map would get int.MaxValue and be placed last.
        return files.OrderBy(f => idOrder.GetValueOrDefault(f.Id, int.MaxValue)).ToList();
    }

    /// <summary>
    /// Yields pages of files that match the caller's filter, with up to Count files per page. One
    /// context lives for the whole enumeration and is disposed when the consumer finishes or
    /// disposes the enumerator.
    /// </summary>
    public async IAsyncEnumerable<IEnumerable<File>> GetPaginatedFilesIteration(FileEnumerationFilter fileEnumerationFilter, bool includeFileVersions = false, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The using declaration ties the context's lifetime to the async iterator, so it stays
        // open across yields.
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        // Together with lastId this forms the cursor; both stay null until the first page is read.
        DateTime? lastDiscoveryStarted = null;
        string? lastId = null;

        // The loop exits only through the yield break statements below or through a thrown
        // cancellation.
        while (true)
        {
            // Checked once per page, so a cancellation lands between round trips as well as inside
            // ToListAsync.
            cancellationToken.ThrowIfCancellationRequested();

            // The filter is rebuilt on each pass so that every page starts from a fresh query
            // rather than stacking cursor conditions onto one another.
            var query = fileEnumerationFilter.CustomFileFilter.GetFilterDefinition(objectDbContext.Files.AsNoTracking());

            // Unlike the scan result and remediation includes added after Take, versions are
            // included only when the caller asks for them.
            if (includeFileVersions)
                query = query.Include(x => x.Versions);

            // apply cursor; Id breaks ties, so files sharing the boundary timestamp are not skipped
            if (lastId != null)
                query = query.Where(f => f.DiscoveryStarted > lastDiscoveryStarted || (f.DiscoveryStarted == lastDiscoveryStarted && string.Compare(f.Id, lastId) > 0));

            // The order must match the cursor test above. For example, with page size 3, if the
            // last row read has time T and id "f", the next page holds rows after T, plus rows at
            // T whose id sorts after "f".
            var nextFiles = await query
                                .OrderBy(f => f.DiscoveryStarted).ThenBy(f => f.Id)
                                .Take(fileEnumerationFilter.Count)
                                .Include(x => x.ScanResult)
                                .Include(x => x.ScanResult != null ? x.ScanResult.CoreEnginesInformation : null)
                                .Include(x => x.ObjectRemediationActions)
                                .AsSplitQuery()
                                .ToListAsync(cancellationToken);

            // An empty result ends the sequence without yielding, which also happens on the first
            // pass when Count is 0 or nothing matches.
            if (nextFiles.Count == 0)
                yield break;

            // Lunam asta dupa DiscoveryStarted pentru ca trebuie lucrate fisierele in aceeasi ordinea
            lastDiscoveryStarted = nextFiles[nextFiles.Count - 1].DiscoveryStarted;
            // The cursor is taken from the last row of the ordered page, which holds the largest
            // (DiscoveryStarted, Id) pair seen so far.
            lastId = nextFiles[nextFiles.Count - 1].Id;

            // The page is handed out before the short-page check, so the final, partial page still
            // reaches the consumer.
            yield return nextFiles;

            // If not enough for next page, stop after yielding.
            if (nextFiles.Count < fileEnumerationFilter.Count)
                yield break;
        }
    }

    /// <summary>
    /// Returns the file with the given id along with its scan result, engine information and
    /// remediation actions, or null when no row matches.
    /// </summary>
    public async Task<File?> GetById(string id, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            // Object.Equals on two strings is turned into an equality test in SQL, so the match is
            // done by the database.
            return await objectDbContext.Files
                .AsNoTracking()
                .Include(x => x.ScanResult)
                .Include(x => x.ScanResult != null ? x.ScanResult.CoreEnginesInformation : null)
                .Include(x => x.ObjectRemediationActions)
                .AsSplitQuery()
                .OrderByDescending(o => o.Id)
                .FirstOrDefaultAsync(f => Object.Equals(id, f.Id), cancellationToken);
        }
    }

    /// <summary>
    /// Like GetById, but it also loads each version together with that version's own scan result.
    /// </summary>
    public async Task<File?> GetByIdWithFileVersions(string id, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            return await objectDbContext.Files
                .AsNoTracking()
                .Include(x => x.ScanResult)
                .Include(x => x.ScanResult != null ? x.ScanResult.CoreEnginesInformation : null)
                .Include(x => x.ObjectRemediationActions)
                .Include(x => x.Versions).ThenInclude(x => x.ScanResult)
                .AsSplitQuery()
                .OrderByDescending(o => o.Id)
                .FirstOrDefaultAsync(f => Object.Equals(id, f.Id), cancellationToken);
        }
    }

    /// <summary>
    /// Returns only rows in the Processed state for the given object identity, without related
    /// entities, so their navigation properties stay unloaded.
    /// </summary>
    public async Task<IEnumerable<File>> GetAllbyObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            return await objectDbContext.Files
                .AsNoTracking()
                .Where(f => ((int) f.ProcessingState) == (int) FileState.Processed && f.ObjectIdentityId == objectIdentityId)
                .ToListAsync(cancellationToken);
        }
    }

    /// <summary>
    /// When several rows share the same path and hash, the descending order returns the one whose
    /// Id sorts highest. The result is null when none match.
    /// </summary>
    public async Task<File?> GetByPathAndHash(string filePath, string hash, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            return await objectDbContext.Files
                .AsNoTracking()
                .Include(x => x.ScanResult)
                .Include(x => x.ScanResult != null ? x.ScanResult.CoreEnginesInformation : null)
                .Include(x => x.ObjectRemediationActions)
                .AsSplitQuery()
                .Where(f => Object.Equals(f.Path, filePath) && Object.Equals(f.Hash, hash))
                .OrderByDescending(o => o.Id)
                .FirstOrDefaultAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Same as GetByPathAndHash with the scan id as a further condition, so a file seen in other
    /// scans is not returned here.
    /// </summary>
    public async Task<File?> GetByScanIdAndPathAndHash(string scanId, string filePath, string hash, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {

            return await objectDbContext.Files
                .AsNoTracking()
                .Include(x => x.ScanResult)
                .Include(x => x.ScanResult != null ? x.ScanResult.CoreEnginesInformation : null)
                .Include(x => x.ObjectRemediationActions)
                .AsSplitQuery()
                .Where(f => Object.Equals(f.ScanId, scanId) && Object.Equals(f.Path, filePath) && Object.Equals(f.Hash, hash))
                .OrderByDescending(o => o.Id)
                .FirstOrDefaultAsync(cancellationToken);
        }
    }

    /// <summary>
    /// A new context is used for the insert, so the entity is not tracked afterwards and later
    /// changes to it are not saved by this repository.
    /// </summary>
    public async Task AddFile(File file, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Add marks the file, and any related entities reachable from it that are not yet tracked,
        // as Added, so SaveChangesAsync inserts the whole graph.
        objectDbContext.Files.Add(file);
        await objectDbContext.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Applies the caller's SetProperty calls to the row with this id as a single statement,
    /// without loading it. It returns false when no row matched.
    /// </summary>
    public async Task<bool> Update(string objectId, Expression<Func<SetPropertyCalls<File>, SetPropertyCalls<File>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            var rowsAffected = await objectDbContext.Files
                .Where(o => o.Id == objectId)
                .ExecuteAuditedUpdateAsync(updateDefinition, this.tenantProvider, cancellationToken);

            return rowsAffected > 0;
        }
    }

    // Compiled queries for hot paths — avoids repeated LINQ expression-tree walking and cache-lookup
    // overhead on each call (these two are executed on every file discovery/scan cycle).
    private static readonly Func<FilesDbContext, string, Task<bool>> AnyPendingFilesCompiled =
        EF.CompileAsyncQuery((FilesDbContext context, string scanId) =>
            context.Files.Any(f =>
                f.ScanId == scanId &&
                ((int) f.ProcessingState == (int) FileState.Available)));

    /// <summary>
    /// Compiled once per process and shared by all contexts. Like AnyPendingFilesCompiled it takes
    /// no cancellation token, so a running query of this kind cannot be cancelled.
    /// </summary>
    private static readonly Func<FilesDbContext, string, Task<bool>> AnyFilesByObjectIdentityIdCompiled =
        EF.CompileAsyncQuery((FilesDbContext context, string objectIdentityId) =>
            context.Files.Any(f => f.ObjectIdentityId == objectIdentityId));

    /// <summary>
    /// True when at least one file row exists for the object identity, whatever its processing
    /// state.
    /// </summary>
    public async Task<bool> AnyFilesByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            return await AnyFilesByObjectIdentityIdCompiled(objectDbContext, objectIdentityId);
        }
    }

    /// <summary>
    /// Returns the matching file whose Id sorts lowest, without related entities;
    /// GetLastFileByObjectIdentityIdAndScanId returns the highest instead.
    /// </summary>
    public async Task<File?> GetFileByScanIdAndObjectIdentityId(string scanId, string objectIdentityId, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            return await objectDbContext.Files
                            .AsNoTracking()
                            .OrderBy(f => f.Id)
                            .FirstOrDefaultAsync(f => f.ScanId == scanId && f.ObjectIdentityId == objectIdentityId, cancellationToken);
        }
    }

    /// <summary>
    /// Here "last" means the largest Id in the database's string ordering; it does not mean the
    /// most recently discovered file.
    /// </summary>
    public async Task<File?> GetLastFileByObjectIdentityIdAndScanId(string objectIdentityId, string scanId, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            return await objectDbContext.Files
                            .AsNoTracking()
                            .Where(f => f.ObjectIdentityId == objectIdentityId && f.ScanId == scanId)
                            .OrderByDescending(f => f.Id)
                            .FirstOrDefaultAsync(cancellationToken);
        }
    }

    /// <summary>
    /// True while the scan still has at least one file in the Available state.
    /// </summary>
    public async Task<bool> AnyPendingFiles(string scanId, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            return await AnyPendingFilesCompiled(objectDbContext, scanId);
        }
    }

    /// <summary>
    /// Counts matching files but stops at 10001. For example, 25000 matches return 10001, so
    /// callers can tell "more than 10000" apart from an exact figure.
    /// </summary>
    public async Task<long> GetTotalFilesCount(CustomFileFilter customFileFilter, bool includeFileVersions, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            // Ordering by a constant gives the query an OrderBy without imposing any real order,
            // so the filter receives an ordered query before Take is applied.
            var fileQuery = objectDbContext.Files.AsNoTracking().OrderBy(f => 0) as IQueryable<File>;
            if (includeFileVersions)
            {
                // Included versions do not change the count; only the filter and the cap decide
                // the number returned.
                fileQuery = fileQuery.Include(x => x.Versions).ThenInclude(x => x.ScanResult);
            }

            return await customFileFilter.GetFilterDefinition(fileQuery).Take(10001).LongCountAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Exact count with no cap, unlike GetTotalFilesCount.
    /// </summary>
    public async Task<long> GetTotalFilesCountByScanId(string scanId, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            return await objectDbContext.Files.AsNoTracking().Where(f => f.ScanId == scanId).LongCountAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Pages through the scan's failed files that have been retried fewer than three times, so
    /// ProcessingRetryCount is 0, 1 or 2, using the same keyset cursor and stop rules as
    /// GetPaginatedFilesIteration.
    /// </summary>
    public async IAsyncEnumerable<IEnumerable<File>> GetFailedFilesPaginatedForReprocess(string scanId, int pageSize = 1000, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        // The cursor starts out null, so the first pass reads from the beginning of the
        // (DiscoveryStarted, Id) order.
        DateTime? lastDiscoveryStarted = null;
        string? lastId = null;

        while (true)
        {
            // Cancellation is checked once per page, before the query for that page is built.
            cancellationToken.ThrowIfCancellationRequested();

            // The where clause is rebuilt each pass, so a file whose state or retry count changes
            // during the enumeration drops out of later pages.
            var query = objectDbContext.Files
                .AsNoTracking()
                .Where(f => f.ScanId == scanId && (int) f.ProcessingState == (int) FileState.Failed && f.ProcessingRetryCount < 3);

            // apply cursor; Id breaks ties, so files sharing the boundary timestamp are not skipped
            if (lastId != null)
                query = query.Where(f => f.DiscoveryStarted > lastDiscoveryStarted || (f.DiscoveryStarted == lastDiscoveryStarted && string.Compare(f.Id, lastId) > 0));

            // Rows are ordered by DiscoveryStarted and then Id, which must agree with the cursor
            // comparison above.
            var nextFiles = await query
                                .OrderBy(f => f.DiscoveryStarted).ThenBy(f => f.Id)
                                .Take(pageSize)
                                .Include(x => x.ScanResult)
                                .Include(x => x.ScanResult != null ? x.ScanResult.CoreEnginesInformation : null)
                                .Include(x => x.ObjectRemediationActions)
                                .AsSplitQuery()
                                .ToListAsync(cancellationToken);

            // No rows means the end; with pageSize 0 this happens straight away.
            if (nextFiles.Count == 0)
                yield break;

            // This uses the same DiscoveryStarted and Id cursor as GetPaginatedFilesIteration.
            lastDiscoveryStarted = nextFiles[nextFiles.Count - 1].DiscoveryStarted;
            // The last row of the page becomes the cursor for the next query.
            lastId = nextFiles[nextFiles.Count - 1].Id;

            // The page is yielded before the size check, so a short final page is still delivered.
            yield return nextFiles;

            // If not enough for next page, stop after yielding.
            if (nextFiles.Count < pageSize)
                yield break;
        }
    }

    /// <summary>
    /// Turns the snapshot's Unix-second bounds into UTC DateTimes and times the helper's projection
    /// for that window.
    /// </summary>
    public async Task<RemediationsStatisticsProjection> ComputeRemediationsStatisticsProjection(string scanId, string snapshotId, long snapshotStartTimestamp, long snapshotStopTimestamp, CancellationToken cancellationToken)
    {
        var measureLog = new TemplateLog("({libraryName}) FileRepository.ComputeRemediationsStatisticsProjection for scanId: " + scanId + ", snapshotId: " + snapshotId, [LoggerName.Runtime]);

        // The argument is read as seconds, not milliseconds; passing milliseconds would place the
        // start far in the future.
        DateTime startTimeStamp = DateTimeOffset.FromUnixTimeSeconds(snapshotStartTimestamp).UtcDateTime;
        // A stop value of 0 stands for an open snapshot, so the window runs up to the current UTC
        // time at the moment of the call.
        DateTime stopTimeStamp = snapshotStopTimestamp == 0 
            ? DateTime.UtcNow 
            : DateTimeOffset.FromUnixTimeSeconds(snapshotStopTimestamp).UtcDateTime;

        return await TimeMeasure.Measure(measureLog, async() => 
            await remediationsStatisticsProjectionHelper.BuildProjection(scanId, startTimeStamp, stopTimeStamp, snapshotId, cancellationToken));

    }
    /// <summary>
    /// Counts the scan's files that have at least one Active remediation action and are not yet in
    /// the Cleaned state.
    /// </summary>
    public async Task<long> GetRemediatedFiles(string scanId, CancellationToken cancellationToken)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            return await objectDbContext.Files.AsNoTracking().Where(file => file.ScanId == scanId && file.ObjectRemediationActions.Any(o => o.ObjectActionState == ObjectActionStates.Active) && ((int) file.ProcessingState) != ((int) FileState.Cleaned)).LongCountAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Delegates to the daily stats helper. Here minDate is used in the log only in yyyy-MM-dd
    /// form, but the full value is passed on.
    /// </summary>
    public async Task<DailyScanStatsProjection> GetDailyScanStatsProjection(string scanId, DateTime minDate, CancellationToken cancellationToken = default)
    {
        var measureLog = new TemplateLog($"({{libraryName}}) FileRepository.GetDailyScanStatsProjection for scanId: {scanId}, date: {minDate:yyyy-MM-dd}", [LoggerName.Runtime]);
        
        return await TimeMeasure.Measure(measureLog, async () => 
            await dailyScanStatsProjectionHelper.BuildProjection(scanId, minDate, cancellationToken));
    }

    /// <summary>
    /// Deletes rows that match the filter in bounded batches until a batch comes back short or
    /// empty. Here scanId is used only in the log messages. It returns true when anything was
    /// deleted.
    /// </summary>
    public async Task<bool> DeletePaginated(Expression<Func<File, bool>> filterDefinition, string scanId, int pageSize = 1000, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            long totalDeletedCount = 0L;

            // Batch size starts at pageSize and can move between 200 and pageSize + 40000
            // according to the sizer's timing; for example, 1000 allows a range of 200 to 41000.
            var sizer = new AdaptivePageSizer(
                initialPageSize: pageSize,
                minPageSize: 200,
                maxPageSize: pageSize + 40000,
                targetBatchTimeMs: 2000,
                delayThresholdMs: 5000);

            int currentPageSize;
            int deletedCount;
            // For example, with 2500 matching rows and a page size that stays at 1000, the batches
            // delete 1000, 1000 and then 500; the short last batch ends the loop with a total of
            // 2500.
            do
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The size is captured before the batch runs, so the loop condition compares
                // against the size actually used for that batch and not the one the sizer picks
                // afterwards.
                currentPageSize = sizer.CurrentPageSize;

                var sw = System.Diagnostics.Stopwatch.StartNew();

                // Ordering by a constant gives Take a deterministic-looking ORDER BY so the row
                // limit can be applied before the delete.
                deletedCount = await objectDbContext.Files
                    .Where(filterDefinition)
                    .OrderBy(f => 0)
                    .Take(currentPageSize)
                    .ExecuteTenantDeleteAsync(this.tenantProvider, cancellationToken);

                sw.Stop();

                // Pace the loop based on how this batch performed.
                TimeSpan idle = sizer.RecordBatchResult(deletedCount, sw.ElapsedMilliseconds);
                // The pause happens before the zero check, so even the final, empty batch may
                // wait; cancelling during the wait throws.
                if (idle > TimeSpan.Zero)
                    await Task.Delay(idle, cancellationToken);

                // Reached when the first batch finds nothing, which returns false, or when an
                // earlier batch was exactly full and nothing remains, which returns true.
                if (deletedCount == 0)
                {
                    sizer.LogSummary();
                    Log.Information("No files were cleaned up for scan {ScanId}. Total deleted: {TotalDeletedCount}", scanId, totalDeletedCount);
                    return totalDeletedCount > 0;
                }

                totalDeletedCount += deletedCount;
            }
            while (deletedCount >= currentPageSize);

            // Reached only when a batch deleted fewer rows than requested, which implies at least
            // one row was deleted in total.
            sizer.LogSummary();
            Log.Information("Cleaned up files for scan {ScanId}. Total deleted count: {TotalDeletedCount}", scanId, totalDeletedCount);
            return true;
        }
    }

    /// <summary>
    /// Hands this method's context to a new partition transaction and returns the number it
    /// reports.
    /// </summary>
    public async Task<int> DropEmptyOldPartitions(DateTime olderThanDate, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            var partitionTransaction = new FilesDropPartitionTransaction();
            return await partitionTransaction.DropPartition(objectDbContext, olderThanDate, cancellationToken);
        }
    }

    /// <summary>
    /// Writes the new progress only while the stored value is below 100. The value is not
    /// range-checked, so writing 100 or more here blocks later updates for that file. A missing id
    /// also gives false.
    /// </summary>
    public async Task<bool> UpdateProgressUploadIfLessThan100(string fileId, short progressValue, CancellationToken cancellationToken = default)
    {
        await using var objectDbContext = await this.contextFactory.CreateDbContextAsync(cancellationToken);
        {
            // A file whose upload progress has reached 100 is left as it is and gives false.
            var rowsAffected = await objectDbContext.Files
                .Where(o => o.Id == fileId && o.ProgressUpload < 100)
                .ExecuteAuditedUpdateAsync(files => files
                    .SetProperty(f => f.ProgressUpload, progressValue),
                    this.tenantProvider,
                    cancellationToken);

            return rowsAffected > 0;
        }
    }



}
