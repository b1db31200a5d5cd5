/*
 * Builds and runs Entity Framework queries over the ScanWithProps scan rows and turns the results
 * into ScanComposite or ScanCompositeWithStatistics records, without change tracking. Every public
 * method opens its own context from the factory, and the query runs to completion before that
 * context is disposed. Callers can build predicates with CreateCustomFilter, collect them with
 * AddCustomFilter, and pass them to the filter, count and paging methods. The paged methods
 * correct skip and take, count the filtered set before ordering and paging, and return the page
 * together with that total in a ScanPage. The "latest per repository" methods group scans and keep
 * one id per group. One method writes a scan's AdditionalProperties column directly with raw SQL.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using static Mddso.Common.Data.Composites.ScanCompositeBase;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;

namespace Mddso.Common.Data.Repositories
{
    public sealed partial class ScanAdvancedRepository : IScanAdvancedRepository
    {
        /// <summary>
        /// Each method creates and disposes its own context from this factory, so no context or
        /// tracked entity is shared between calls or threads.
        /// </summary>
        private readonly IDbContextFactory<Mddso.Common.Data.Contexts.DbContext> _contextFactory;
        private readonly ILogger<ScanAdvancedRepository> _logger;

        /// <summary>
        /// Replaces a take of zero or less in the paged methods, and a count of zero or less in
        /// GetLatestCompletedScanPerRepoWithStatistics. MaxPageSize caps only that count; the paged
        /// methods do not apply it to take.
        /// </summary>
        public const int DefaultPageSize = 20;
        public const int MaxPageSize = 100;
        /// <summary>
        /// Replaces a negative skip, so skip -5 reads from the first row.
        /// </summary>
        public const int DefaultSkip = 0;
        public ScanAdvancedRepository(IDbContextFactory<Mddso.Common.Data.Contexts.DbContext> contextFactory, ILogger<ScanAdvancedRepository> logger)
        {
            _contextFactory = contextFactory;
            _logger = logger;
            // These strings equal keys that CreateCustomFilter matches, so a caller can pass
            // StorageIdFieldName as the fieldName argument. ScanningState has no such property,
            // but its literal key is still accepted.
            ScanTypeFieldName = "ScanType";
            StorageIdFieldName = "StorageId";
            RepositoryIdFieldName = "RepositoryId";
            WorkflowIdFieldName = "WorkflowId";
        }

        public string ScanTypeFieldName { get; }
        public string StorageIdFieldName { get; }
        public string RepositoryIdFieldName { get; }
        public string WorkflowIdFieldName { get; }
        /// <summary>
        /// Matches fieldName exactly and case-sensitively. ScanType and ScanningState values are
        /// parsed into enums first, so an invalid value throws here rather than when the query
        /// runs. For example, ("ScanType", "realtime") yields s =&gt; s.ScanType ==
        /// ScanType.RealTime. StorageId is compared as a raw string. The RepositoryId and
        /// WorkflowId predicates exclude rows whose AdditionalProperties is null. Any other field
        /// is logged and thrown as ScanAdvancedRepositoryException.
        /// </summary>
        public Expression<Func<ScanCompositeProjectionSql, bool>> CreateCustomFilter(string fieldName, string fieldValue)
        {
            return fieldName switch
            {
                "ScanType" => BuildScanTypePredicate(fieldValue),
                "ScanningState" => BuildScanningStatePredicate(fieldValue),
                "StorageId" => s => s.StorageId == fieldValue,
                "RepositoryId" => BuildRepositoryPredicate(fieldValue),
                "WorkflowId" => s => s.AdditionalProperties != null
                                     && s.AdditionalProperties.WorkflowId == fieldValue,
                _ => throw LogAndCreateException($"Unsupported field '{fieldName}'. Allowed: ScanType, ScanningState, StorageId, RepositoryId, WorkflowId.")
            };
        }

        /// <summary>
        /// Builds no query and opens no context. The returned list can go straight to the list
        /// overload of GetScansByCustomFilters, which ANDs every entry. Calling it twice with the
        /// same input gives two separate lists.
        /// </summary>
        public List<Expression<Func<ScanCompositeProjectionSql, bool>>> AddCustomFilter(
            IEnumerable<Expression<Func<ScanCompositeProjectionSql, bool>>> filters,
            Expression<Func<ScanCompositeProjectionSql, bool>> filterToAdd)
        {
            // Create a new List from the incoming collection (or an empty list)
            var newFilters = filters?.ToList() ?? new  List<Expression<Func<ScanCompositeProjectionSql, bool>>>();

            // Add the new filter
            newFilters.Add(filterToAdd);

            // Return the new collection
            return newFilters;
        }

        /// <summary>
        /// Each filter adds another Where, so all filters must hold (AND). An empty sequence
        /// returns every scan. The sequence itself must not be null, because the foreach enumerates
        /// it.
        /// </summary>
        public async Task<List<ScanComposite>> GetScansByCustomFilters(IEnumerable<Expression<Func<ScanCompositeProjectionSql, bool>>> filters,
            CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            var query = context.ScanWithProps.AsQueryable();
            foreach (var filter in filters)
            {
                query = query.Where(filter);    
            }
            // ToListAsync is awaited here so the rows are read while the context is still alive.
            // Returning the unexecuted query would leave it bound to a disposed context.
            return await Project(context, query).ToListAsync(cancellationToken);
        }
        /// <summary>
        /// Single-predicate form of the method above. It gives the same result as passing a
        /// one-element list.
        /// </summary>
        public async Task<List<ScanComposite>> GetScansByCustomFilters(Expression<Func<ScanCompositeProjectionSql, bool>> filter, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await Project(context, context.ScanWithProps.Where(filter))
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// The count runs in the database on the filtered rows, with no projection and no
        /// statistics.
        /// </summary>
        public async Task<int> CountByCustomFilters(Expression<Func<ScanCompositeProjectionSql, bool>> filter, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await context.ScanWithProps.Where(filter).CountAsync(cancellationToken);
        }

        /// <summary>
        /// Returns every matching scan, unpaged, each paired with its statistics row. A scan
        /// without one gets ScanStatistics.Default in WithStatistics.
        /// </summary>
        public async Task<List<ScanCompositeWithStatistics>> GetScansByCustomFiltersWithStatistics(Expression<Func<ScanCompositeProjectionSql, bool>> filter, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await ProjectWithStatistics(
                context,
                context.ScanWithProps
                    .Where(filter)
                    .Include(s => s.ScanStatistics)
            ).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// The filter is required. Skip and take are corrected, an optional search is ANDed in, and
        /// the total is counted on the filtered and searched set before paging. Ordering then
        /// follows sortBy. For example, skip -5, take 0 and no sortBy return the first 20 scans by
        /// StartTime, newest first, with the full match count as the total. Each row also carries
        /// its file count and, for single-file scans, the file name.
        /// </summary>
        public async Task<ScanPage> GetScansPageByCustomFiltersWithStatistics(
            Expression<Func<ScanCompositeProjectionSql, bool>> filter,
            int skip,
            int take,
            bool sortAscending = false,
            string? sortBy = null,
            string? search = null,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(filter);

            // Take has no upper bound here, so a large take is passed to the database unchanged.
            if (skip < 0) skip = DefaultSkip;
            if (take <= 0) take = DefaultPageSize;

            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

            // Base query
            var baseQuery = context.ScanWithProps.Where(filter);

            // Apply search if provided
            if (!string.IsNullOrWhiteSpace(search))
                baseQuery = baseQuery.Where(BuildSearchPredicate(context, search));

            // 1) Count BEFORE pagination
            var totalCount = await baseQuery.CountAsync(cancellationToken);

            // 2) Apply ordering → skip → take
            var pageQuery = ApplyOrdering(baseQuery, sortBy, sortAscending)
                .Skip(skip)
                .Take(take);

            // 3) Project into snapshot models
            var scans = await ProjectWithStatisticsAndDirectFileName(context, pageQuery)
                .ToListAsync(cancellationToken);

            // The total is the match count before paging, so a caller can work out the number of
            // pages even when this page is short or empty.
            return new ScanPage(scans,totalCount);
        }


        /// <summary>
        /// Pages only DirectFile-protocol scans of one storage, always newest StartTime first; no
        /// sort option is offered. A null, empty or whitespace storageId throws. Rows come from
        /// ProjectWithStatistics, so their file count and file name are null.
        /// </summary>
        public async Task<ScanPage> GetDirectFileScansPage(string storageId, int skip, int take, string? search = null, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(storageId, nameof(storageId));

            if (skip < 0) skip = DefaultSkip;
            if (take <= 0) take = DefaultPageSize;

            // The enum name is computed outside the expression because AdditionalProperties stores
            // the protocol as a string, which the query compares as a parameter.
            var protocolType = ProtocolType.DirectFile.ToString();

            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            IQueryable<ScanCompositeProjectionSql> baseQuery
                = context.ScanWithProps.Where(s => s.StorageId == storageId
                                                   && s.AdditionalProperties != null
                                                   && s.AdditionalProperties.ProtocolType == protocolType);

            if (!string.IsNullOrWhiteSpace(search))
            {
                // Both sides are lowercased, which gives a case-insensitive substring match.
                // Unlike BuildSearchPredicate, the term is not trimmed, so surrounding spaces
                // become part of the match.
                var term = search.ToLower();
                // Match the scan name or the name of any file belonging to the scan.
                baseQuery = baseQuery.Where(s =>
                    (s.Name != null && s.Name.ToLower().Contains(term))
                    || context.Files.Any(f => f.ScanId == s.Id && f.Name.ToLower().Contains(term))
                );
            }

            // Counted before ordering and paging, so the total covers every matching scan.
            var total = await baseQuery.CountAsync(cancellationToken);

            var pageQuery = baseQuery
                .OrderByDescending(s => s.StartTime)
                .Skip(skip)
                .Take(take);

            var result = await ProjectWithStatistics(context, pageQuery).ToListAsync(cancellationToken);
            return new ScanPage(result, total);
        }

        /// <summary>
        /// The sortBy value is compared after ToLowerInvariant. "name", "priority" and
        /// "triggertype" map to Name, Priority and ScanType; anything else, including null, sorts
        /// by StartTime. For example, sortBy "TriggerType" with ascending false gives
        /// OrderByDescending(s =&gt; s.ScanType).
        /// </summary>
        private static IOrderedQueryable<ScanCompositeProjectionSql> ApplyOrdering(IQueryable<ScanCompositeProjectionSql> query, string? sortBy, bool ascending)
        {
            return sortBy?.ToLowerInvariant() switch
            {
                "name" => ascending ? query.OrderBy(s => s.Name) : query.OrderByDescending(s => s.Name),
                "priority" => ascending ? query.OrderBy(s => s.Priority) : query.OrderByDescending(s => s.Priority),
                "triggertype" => ascending ? query.OrderBy(s => s.ScanType) : query.OrderByDescending(s => s.ScanType),

                // Default: StartTime
                _ => ascending ? query.OrderBy(s => s.StartTime) : query.OrderByDescending(s => s.StartTime)
            };
        }

        /// <summary>
        /// The connection argument is matched against StorageId. The repository argument is
        /// accepted as either the repository name or its id. Among completed scans on the given
        /// reference, the one with the greatest StopTime is returned, or null if none match.
        /// </summary>
        public async Task<ScanComposite?> GetLatestCompletedScanForReference(string connection, string repository, string reference, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await Project(context, context.ScanWithProps
                    .Where(s => s.ScanningState == ScanningState.Completed
                    && s.StorageId == connection
                                && (s.AdditionalProperties.RepositoryName == repository ||
                                    s.AdditionalProperties.RepositoryId == repository)
                                && s.AdditionalProperties.RepositoryReference == reference)
                    .OrderByDescending(s => s.StopTime))
                .FirstOrDefaultAsync(cancellationToken);
        }


        /// <summary>
        /// Returns every real-time scan of the storage, in any scanning state and in no set order.
        /// </summary>
        public async Task<List<ScanComposite>> GetRealTimeScansForStorage(string storageId, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await Project(context, context.ScanWithProps
                .Where(s => s.ScanType == ScanType.RealTime
                            && s.StorageId == storageId))
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Returns all scans of the storage, of any type and state, unpaged.
        /// </summary>
        public async Task<List<ScanComposite>> GetScansForStorage(string storageId, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await Project(context, context.ScanWithProps
                .Where(s => s.StorageId == storageId))
                .ToListAsync(cancellationToken);
        }


        /// <summary>
        /// Matches the workflow id inside AdditionalProperties, restricted to real-time scans.
        /// </summary>
        public async Task<List<ScanComposite>> GetRealTimeScansForWorkflow(string workflowId, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await Project(context, context.ScanWithProps
                .Where(s => s.ScanType == ScanType.RealTime
                            && s.AdditionalProperties.WorkflowId == workflowId))
                .ToListAsync(cancellationToken);
        }


        /// <summary>
        /// Matches repositoryId against ScanPartition, not AdditionalProperties.RepositoryId. The
        /// query has no ordering, so if several rows match it does not define which one comes back.
        /// No match returns null.
        /// </summary>
        public async Task<ScanComposite?> GetRealTimeScanForRepository(string repositoryId, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            var query = context.ScanWithProps
                .Where(s => s.ScanType == ScanType.RealTime
                            && s.ScanPartition == repositoryId);

            return await Project(context, query)
                .FirstOrDefaultAsync(cancellationToken);
        }

        private Expression<Func<ScanCompositeProjectionSql, bool>> BuildScanTypePredicate(string value)
        {
            // Parsing ignores case, so "completed" and "Completed" give the same enum value, which
            // the expression then captures as a constant.
            if (!Enum.TryParse<ScanType>(value, true, out var scanType))
                throw LogAndCreateException($"Invalid ScanType '{value}'.");

            return s => s.ScanType == scanType;
        }

        /// <summary>
        /// Same parsing rule as BuildScanTypePredicate. A failed parse is logged and thrown before
        /// any query is built.
        /// </summary>
        private Expression<Func<ScanCompositeProjectionSql, bool>> BuildScanningStatePredicate(string value)
        {
            if (!Enum.TryParse<ScanningState>(value, true, out var state))
                throw LogAndCreateException($"Invalid ScanningState '{value}'.");
            return s => s.ScanningState == state;
        }
        /// <summary>
        /// The null check keeps scans without AdditionalProperties out of the result instead of
        /// comparing a missing value.
        /// </summary>
        private Expression<Func<ScanCompositeProjectionSql, bool>> BuildRepositoryPredicate(string repositoryId)
        {
            return s => s.AdditionalProperties != null &&
                        s.AdditionalProperties.RepositoryId == repositoryId;
        }

        /// <summary>
        /// Wraps the trimmed term in % so that ILike, PostgreSQL's case-insensitive LIKE, matches
        /// it anywhere in the text. For example, " main " becomes "%main%". Characters such as % or
        /// _ typed by the user act as LIKE wildcards.
        /// </summary>
        private static Expression<Func<ScanCompositeProjectionSql, bool>> BuildSearchPredicate(Mddso.Common.Data.Contexts.DbContext context, string search)
        {
            var pattern = $"%{search.Trim()}%";

            // Computed outside the lambda so the enum name is sent as a string parameter.
            var directFileProtocolType = ProtocolType.DirectFile.ToString();

            // Null text columns are coalesced to an empty string, which a pattern built from a
            // non-blank term never matches. Because && binds tighter than ||, the last clause
            // reads as "is DirectFile AND has a file whose name matches", so file names are
            // searched only for DirectFile scans.
            return s =>
                EF.Functions.ILike(s.Id, pattern) ||
                EF.Functions.ILike(s.Name ?? string.Empty, pattern) ||
                (s.AdditionalProperties != null &&
                 (
                     EF.Functions.ILike(s.AdditionalProperties.RepositoryName ?? string.Empty, pattern) ||
                     EF.Functions.ILike(s.AdditionalProperties.WorkflowName ?? string.Empty, pattern) ||
                     EF.Functions.ILike(s.AdditionalProperties.RepositoryReference ?? string.Empty, pattern) ||
                     EF.Functions.ILike(s.AdditionalProperties.ServiceName ?? string.Empty, pattern) ||
                     EF.Functions.ILike(s.AdditionalProperties.Connection ?? string.Empty, pattern)
                 )) ||
                (s.AdditionalProperties != null && s.AdditionalProperties.ProtocolType == directFileProtocolType) && context.Files.Any(f => f.ScanId == s.Id && EF.Functions.ILike(f.Name, pattern)
                );
        }

        /// <summary>
        /// Logs at error level and returns the exception instead of throwing it, so it can be used
        /// in throw expressions such as the switch arm in CreateCustomFilter.
        /// </summary>
        private ScanAdvancedRepositoryException LogAndCreateException(string message)
        {
            _logger.LogError("{Message}", message);
            return new ScanAdvancedRepositoryException(message);
        }

        /// <summary>
        /// Updates the AdditionalProperties JSON blob for a specific scan record.
        /// </summary>
        public async Task<int> UpdateScanAdditionalProperties(
                string scanId,
                AdditionalProperties additionalProperties,
                CancellationToken cancellationToken = default)
        {
            // Stops before validation or opening a context if the caller has already cancelled.
            cancellationToken.ThrowIfCancellationRequested();

            // An empty id is rejected as well, with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(scanId))
                throw new ArgumentNullException(nameof(scanId), "ScanId cannot be null or empty.");

            if (additionalProperties == null)
                throw new ArgumentNullException(nameof(additionalProperties), "AdditionalProperties cannot be null.");

            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

            // Serialize the properties to a JSON string for DB storage
            var jsonString = JsonSerializer.Serialize(additionalProperties);

            // The values go to the database as parameters, not spliced into the SQL text. The
            // ::jsonb cast turns the serialized text into a PostgreSQL jsonb value. Because no
            // entity is loaded, only this one column is written. The result is 0 when no scan has
            // that id.
            var affected = await context.Database.ExecuteSqlRawAsync(@"
                 UPDATE ""scans"" SET ""AdditionalProperties"" = @p0::jsonb WHERE ""Id"" = @p1 ",
new object[] { jsonString, scanId }, cancellationToken: cancellationToken);

            // Logs 0 as well, so an update that matched no row is visible in the logs.
            _logger.LogInformation(
                "Updated AdditionalProperties jsonb for Scan {ScanId}. Rows affected: {Affected}",
                scanId, affected);

            return affected;
        }

        /// <summary>
        /// Gets multiple scans by their IDs using batched SQL queries
        /// </summary>
        public async Task<List<ScanComposite>> GetScansByIds(IEnumerable<string> scanIds, CancellationToken cancellationToken = default)
        {
            // A null sequence throws. An empty one returns an empty list without opening a
            // context.
            ArgumentNullException.ThrowIfNull(scanIds);

            // The ids are materialized once so Contains can become a database IN or array test.
            // Duplicate ids still yield one row per scan.
            var scanIdList = scanIds.ToList();
            if (scanIdList.Count == 0)
            {
                return new List<ScanComposite>();
            }

            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

            return await Project(context, context.ScanWithProps
                .Where(s => scanIdList.Contains(s.Id)))
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Makes two round trips. The first groups completed scans that have a RepositoryId by
        /// repository and keeps the id with the greatest StopTime; for example, if repository A has
        /// scans stopping at 10:00 and 12:00, the 12:00 one wins. The second reloads those ids with
        /// statistics. The order of the returned list is not set by the query.
        /// </summary>
        public async Task<List<ScanCompositeWithStatistics>> GetLatestScanForRepositoryWithStatistics(
     Expression<Func<ScanCompositeProjectionSql, bool>> filter, CancellationToken cancellationToken)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

            var latestPerRepository = await context.ScanWithProps
                .Where(filter)
                .Where(s => s.AdditionalProperties != null && s.AdditionalProperties.RepositoryId != null)
                .Where(s => s.ScanningState == ScanningState.Completed)
                .GroupBy(s => s.AdditionalProperties!.RepositoryId)
                .Select(g => new
                {
                    RepositoryId = g.Key,
                    LatestScanId = g.OrderByDescending(s => s.StopTime).Select(s => s.Id).First()
                })
                .ToListAsync(cancellationToken);

            // If nothing qualifies, the second query is skipped.
            if (latestPerRepository.Count == 0)
            {
                return new List<ScanCompositeWithStatistics>();
            }

            var scanIds = latestPerRepository.Select(x => x.LatestScanId).ToList();

            return await ProjectWithStatistics(
                context,
                context.ScanWithProps
                    .Include(s => s.ScanStatistics)
                    .Where(s => scanIds.Contains(s.Id))
            )
            .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Count is corrected first: 0 or -3 becomes 20, 250 becomes 100, and 50 stays 50. A null
        /// storageId or windowStart turns off that filter. A repository whose latest completed scan
        /// has no statistics row is dropped, not replaced by an older scan. The rest are ranked by
        /// RiskScore, highest first, with RepositoryName breaking ties.
        /// </summary>
        public async Task<List<ScanCompositeWithStatistics>> GetLatestCompletedScanPerRepoWithStatistics(
    string? storageId,
    DateTime? windowStart,
    IReadOnlyCollection<ScanType> excludedScanTypes,
    int count,
    CancellationToken cancellationToken = default)
        {
            count = count <= 0 ? DefaultPageSize : Math.Min(count, MaxPageSize);

            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

            // Left unexecuted, so it becomes a subquery of finalQuery and the whole selection runs
            // as one SQL statement.
            var latestScanIds = context.ScanWithProps
                .Where(s => s.ScanningState == ScanningState.Completed)
                .Where(s => !excludedScanTypes.Contains(s.ScanType))
                .Where(s => (storageId == null || s.StorageId == storageId))
                .Where(s => (windowStart == null || s.StartTime >= windowStart))
                .Where(s => s.AdditionalProperties != null && s.AdditionalProperties.RepositoryId != null)
                .GroupBy(s => s.AdditionalProperties!.RepositoryId)
                .Select(g => g.OrderByDescending(s => s.StopTime).Select(s => s.Id).First());

            var finalQuery = context.ScanWithProps
                .Include(s => s.ScanStatistics)
                .Where(s => latestScanIds.Contains(s.Id))
                .Where(s => s.ScanStatistics != null)
                .OrderByDescending(s => s.ScanStatistics!.RiskScore)
                .ThenBy(s => s.AdditionalProperties!.RepositoryName)
                .Take(count);

            var result = await ProjectWithStatistics(context, finalQuery).ToListAsync(cancellationToken);
            // Sorts the materialized list again by RiskScore. LINQ's OrderByDescending is stable,
            // so equal scores keep the repository-name order produced by the database.
            return result.OrderByDescending(s => s.Statistics.RiskScore).ToList();
        }

        // The conversions run on the materialized rows; the statistics row and the file columns
        // are read in the same query, so each helper stays an EF query for ToListAsync/FirstOrDefaultAsync.
        private static IQueryable<ScanComposite> Project(Mddso.Common.Data.Contexts.DbContext context, IQueryable<ScanCompositeProjectionSql> query) =>
            query.AsNoTracking().Select(s => ConvertScanProjectionToScanComposite(s));

        /// <summary>
        /// Passes null for the file count and the file name, so rows from this helper never carry
        /// either.
        /// </summary>
        private static IQueryable<ScanCompositeWithStatistics> ProjectWithStatistics(Mddso.Common.Data.Contexts.DbContext context, IQueryable<ScanCompositeProjectionSql> query) =>
            query.AsNoTracking().Select(s => WithStatistics(s, s.ScanStatistics, null, null));

        /// <summary>
        /// Adds two correlated subqueries on Files per scan. A scan with one file gets count 1 and
        /// that file's name. A scan with three files gets count 3, and WithStatistics then drops
        /// the name. Because the name is kept only when the count is 1, the unordered
        /// FirstOrDefault is never ambiguous.
        /// </summary>
        private static IQueryable<ScanCompositeWithStatistics> ProjectWithStatisticsAndDirectFileName(Mddso.Common.Data.Contexts.DbContext context, IQueryable<ScanCompositeProjectionSql> query) =>
            query.AsNoTracking().Select(s => WithStatistics(s, s.ScanStatistics,
                context.Files.Count(f => f.ScanId == s.Id),
                context.Files.Where(f => f.ScanId == s.Id).Select(f => f.Name).FirstOrDefault()));

        // A scan without a statistics row gets the shared default; the single name is kept only
        // when the scan has exactly one file.
        private static ScanCompositeWithStatistics WithStatistics(ScanCompositeProjectionSql scan, ScanStatistics? statistics, int? fileCount, string? firstFileName)
        {
            // The base fields come from the same conversion Project uses, so both projections fill
            // the shared fields alike.
            var composite = ConvertScanProjectionToScanComposite(scan);
            // When fileCount is null, null == 1 is false, so the name is null as well.
            return new ScanCompositeWithStatistics(composite.Id, composite.Name, composite.DiscoveryState, composite.ScanningState,
                composite.ScanType, composite.StartTime, composite.StopTime, composite.ExecutionId, composite.Errors, composite.Priority,
                composite.RealTimeIsEnabled, composite.RealTimeStartDate, composite.RealTimeHandlingType, composite.StorageId,
                composite.ScanScheduleId, composite.UserId, composite.WorkflowId, composite.TenantId, composite.ScanExtProps,
                composite.ScanPartition, statistics ?? ScanStatistics.Default, fileCount, fileCount == 1 ? firstFileName : null);
        }

        /// <summary>
        /// Returns one scan id per (RepositoryId, RepositoryReference) pair, chosen by the latest
        /// StartTime. Unlike the other "latest" methods, it does not require a completed state. For
        /// example, if branch main has scans starting at 08:00 and 09:00, the 09:00 id is returned
        /// alongside the latest id for each other branch. Null ids or references form their own
        /// groups.
        /// </summary>
        public async Task<List<string>> GetLatestScanIdsPerRepoBranch(
    Expression<Func<ScanCompositeProjectionSql, bool>> filter,
    CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

            var filtered = context.ScanWithProps
                .Where(filter)
                .Where(s => s.AdditionalProperties != null);

            return await filtered
                .GroupBy(s => new
                    {
                        RepositoryId = s.AdditionalProperties!.RepositoryId,
                        RepositoryReference = s.AdditionalProperties!.RepositoryReference
                    })
                .Select(g => g.OrderByDescending(x => x.StartTime).Select(x => x.Id).First())
                .ToListAsync(cancellationToken);
        }
    }
}
