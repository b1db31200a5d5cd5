/*
 * Reads scan projections from a database context that is created for each call through the
 * injected factory. The single-item lookups open a context, query ScanWithProps and dispose the
 * context before returning. The paginated methods stream results as async sequences of pages. Each
 * one builds or accepts a filter, then hands it to a shared private helper that orders the rows
 * and reads them with Skip/Take. The helper owns no context, so each outer method keeps its
 * context open until enumeration of the pages ends.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.core.infrastructure;
using LinqKit;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices; // Required for EnumeratorCancellation
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using DbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Data.Repositories
{
    [ExcludeFromCodeCoverage(Justification = "Repository related")]
    public partial class ScanRepository : PostgresObjectRepository<ScanCompositeProjectionSql>, IScanRepository
    {
        /// <summary>
        /// The factory is handed to the base class, which exposes it as _contextFactory for every
        /// query method here.
        /// </summary>
        public ScanRepository(IDbContextFactory<DbContext> contextFactory)
            : base(contextFactory)
        {
        }

        /// <summary>
        /// Returns the first scan whose Id equals scanId, or null when no row matches.
        /// </summary>
        public async Task<ScanCompositeProjectionSql> GetById(string scanId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

            // The context is disposed when this block ends, which is after the awaited query has
            // finished.
            await using (context)
            {
                return await context.ScanWithProps.FirstOrDefaultAsync(scan => scan.Id == scanId, cancellationToken);
            }
        }

        public async Task<ScanCompositeProjectionSql> GetOneByScanTypeStorageAndRepositoryId(string storageId, ScanType scanType, string repositoryId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

            await using (context)
            {
                // The scan type is compared directly, and repositoryId is matched
                // against ScanPartition; the first match is returned, or null if there is none.
                return await context.ScanWithProps
                    .Where(x => x.StorageId == storageId && x.ScanType == scanType && x.ScanPartition == repositoryId)
                    .FirstOrDefaultAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Filters given here are combined with AND, and paging always orders by "Id".
        /// EnumeratorCancellation lets a token supplied through WithCancellation reach this method
        /// as well.
        /// </summary>
        public async IAsyncEnumerable<IEnumerable<ScanCompositeProjectionSql>> GetAllPaginated(
            IEnumerable<ScanTypeFilter> scanTypes,
            DiscoveryState? discoveryState = null,
            ScanningState? scanningState = null,
            int pageSize = 1000,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

            await using (context)
            {
                // Build the predicate with all filters
                var filterDefinition = ComposeFilter(scanTypes, discoveryState, scanningState);

                // The helper already receives the token as an argument, so the enumerator is
                // requested with default. Because each page is yielded inside the await using
                // scopes, the context stays alive between pages.
                await using var enumerator = GetAllByFilterPaginatedInternal(
                    context,
                    filterDefinition,
                    pageSize,
                    "Id",
                    cancellationToken).GetAsyncEnumerator(default);

                while (await enumerator.MoveNextAsync())
                {
                    yield return enumerator.Current;
                }
            }
        }

        /// <summary>
        /// Starts from an always-true predicate and ANDs on each filter that is present, using
        /// LinqKit's And. For example, types [A, B] with a discovery state and no scanning state
        /// give x =&gt; true &amp;&amp; [A, B].Contains(x.ScanType) &amp;&amp; x.DiscoveryState ==
        /// state. A null or empty type list adds no type condition, so every type matches.
        /// </summary>
        private static Expression<Func<ScanCompositeProjectionSql, bool>> ComposeFilter(
            IEnumerable<ScanTypeFilter> scanTypes,
            DiscoveryState? discoveryState = null,
            ScanningState? scanningState = null)
        {
            var filterDefinition = (Expression<Func<ScanCompositeProjectionSql, bool>>)(x => true);

            if (scanTypes != null && scanTypes.Any())
            {
                // Each filter is cast to ScanType and collected into a list, so the predicate
                // captures one fixed set of values for Contains.
                var scanTypeValues = scanTypes.Select(f => (ScanType)f).ToList();
                filterDefinition = filterDefinition.And(x => scanTypeValues.Contains(x.ScanType));
            }

            if (discoveryState.HasValue)
            {
                var state = discoveryState.Value;
                filterDefinition = filterDefinition.And(x => x.DiscoveryState == state);
            }

            if (scanningState.HasValue)
            {
                var state = scanningState.Value;
                filterDefinition = filterDefinition.And(x => x.ScanningState == state);
            }

            return filterDefinition;
        }

        /// <summary>
        /// Takes the caller's predicate and the name of the ordering property, and yields the same
        /// pages as the non-generic IEnumerable.
        /// </summary>
        public async IAsyncEnumerable<IEnumerable> GetAllByFilterPaginated(
            Expression<Func<ScanCompositeProjectionSql, bool>> filterDefinition,
            int pageSize = 1000,
            string propertyIdentifier = "Id",
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

            await using (context)
            {
                await using var enumerator = GetAllByFilterPaginatedInternal(
                    context,
                    filterDefinition,
                    pageSize,
                    propertyIdentifier,
                    cancellationToken).GetAsyncEnumerator(default);

                while (await enumerator.MoveNextAsync())
                {
                    yield return enumerator.Current;
                }
            }
        }

        private static async IAsyncEnumerable<IEnumerable<ScanCompositeProjectionSql>> GetAllByFilterPaginatedInternal(
            DbContext context,
            Expression<Func<ScanCompositeProjectionSql, bool>> filterDefinition,
            int pageSize,
            string propertyIdentifier,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Rows are read without change tracking. The ordering uses EF.Property by name, so
            // propertyIdentifier must name a mapped property. A fixed order keeps consecutive
            // Skip/Take windows from overlapping.
            var query = context.ScanWithProps
                .AsNoTracking()
                .Where(filterDefinition)
                .OrderBy(scan => EF.Property<object>(scan, propertyIdentifier));

            // A short page is the last one, so no extra query is made for an empty page after it.
            for (var skip = 0; ; skip += pageSize)
            {
                // For example, with 2500 matching rows and pageSize 1000, the queries use skip 0,
                // 1000 and 2000 and return 1000, 1000 and 500 rows. The 500-row page is yielded
                // and then ends the loop.
                var page = await query.Skip(skip).Take(pageSize).ToListAsync(cancellationToken);
                // An empty page is never yielded. When no rows match, the sequence has no pages,
                // and exactly 2000 rows stop after one empty third query.
                if (page.Count > 0)
                {
                    yield return page;
                }

                if (page.Count < pageSize)
                {
                    yield break;
                }
            }
        }
    }
}
