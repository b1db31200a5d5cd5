/*
 * Loads one page of files that match a caller-supplied predicate, projects them into
 * ArchiveFileWithScanResult rows, and attaches archive scan results to the archive rows on that
 * page. The file query is read-only, then passes through ApplySearch and ApplySort and is
 * projected before PaginateObjects runs it with the same queryOptions. A second query runs only
 * when the page holds archive rows. It fetches their archive results by ScanResultId, and those
 * items are updated in place before the same page object is returned.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Repositories.Generics;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Entities.ExtendedEntities;
using LinqKit;
using File = jalridex.mdss.database.common.File;
using ArchiveScanResult = Mddso.Common.Data.Entities.ExtendedEntities.ArchiveScanResult;

namespace Mddso.Common.Data.Repositories
{
    public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
    {
        /// <summary>
        /// The filter predicate is applied before search and sort, so every later step only sees
        /// files it admits.
        /// </summary>
        public async Task<PaginatedResult<ArchiveFileWithScanResult>> GetPaginatedArchiveFileWithScanResultAsync(
            FilesDbContext context,
            Expression<Func<File, bool>> filterPredicate,
            QueryOptions queryOptions,
            CancellationToken cancellationToken = default
        )
        {
            // 1. Get file query
            var query = context.Files
                .AsNoTracking()
                .Where(filterPredicate);

            // Search and sort run before the projection, so they work on File columns rather than
            // on the projected shape.
            query = ApplySearch(queryOptions, query);
            query = ApplySort(queryOptions, query);

            // 2. Paginate file query
            var fileQuery = query.Select(file => new ArchiveFileWithScanResult
            {
                Id = file.Id,
                Hash = file.Hash,
                Size = file.Size,
                Name = file.Name,
                ScanId = file.ScanId,
                Path = file.Path,
                PathForDisplay = file.PathForDisplay,
                CoreResultString = file.ScanResult != null
                    ? file.ScanResult.CoreScanResult
                    : null,
                IsArchive = file.ScanResult != null &&
                            file.ScanResult.ArchiveScanResults != null &&
                            file.ScanResult.ArchiveScanResults.Any(),
                ProcessingState = file.ProcessingState,
                ProgressScan = file.ProgressScan,
                ScanResultId = file.ScanResultId,
                StartTime = file.StreamingStartedTime
            });

            // IsArchive is computed inside this projection as whether the file's scan result has
            // any archive scan results. The later steps rely on that flag.
            var pagedFiles = await fileQuery.PaginateObjects(queryOptions, cancellationToken);

            // 3. If paginated result is empty, return it
            if (!pagedFiles.Items.Any()) return pagedFiles;

            // 4. If paginated files are archives, get all archive scan result
            var fileScanResultIds = pagedFiles.Items
                .Where(f => f.IsArchive == true && f.ScanResultId != null)
                .Select(f => f.ScanResultId).ToList();

            // When no row on the page is an archive with a scan result id, the second query is
            // skipped and ExtractedFiles stays unset on every row.
            if (fileScanResultIds.Count > 0)
            {
                // Contains over the in-memory id list restricts the read to archive results
                // belonging to this page. A null ParentId becomes an empty string.
                var archiveScanResultQuery = context.ArchiveScanResults
                    .AsNoTracking()
                    .Where(archive => fileScanResultIds.Contains(archive.ScanResultId))
                .Select(archiveScanResult => new
                {
                    archiveScanResult.ScanResultId,
                    ArchiveResult = new ArchiveScanResult
                    {
                        CoreResultString = archiveScanResult.CoreScanResult,
                        Id = archiveScanResult.Id,
                        ScanResultId = archiveScanResult.ScanResultId,
                        ParentId = archiveScanResult.ParentId ?? string.Empty,
                        ResultI = archiveScanResult.ResultI,
                        ScanAllResultI = (int)archiveScanResult.ScanAllResultI,
                        Vulnerabilities = (int?)archiveScanResult.Vulnerabilities,
                        HasVulnerability = archiveScanResult.HasVulnerability,
                        DlpVerdict = (long?)archiveScanResult.DlpVerdict,
                        TotalDetections = (int?)archiveScanResult.TotalDetections,
                    }
                });
                // ToLookup groups every archive result sharing a ScanResultId. For example, three
                // results with id 7 become one group of three for the file whose ScanResultId is
                // 7.
                var archiveScanResults = (await archiveScanResultQuery.ToListAsync(cancellationToken))
                    .ToLookup(a => a.ScanResultId, a => a.ArchiveResult);

                // 5. Update ExtractedFiles field for archive file
                foreach (var file in pagedFiles.Items)
                {
                    // A lookup indexer returns an empty sequence for a missing key. Without this
                    // Contains check, rows without archive results would get an empty
                    // ExtractedFiles instead of staying unset.
                    if (file.ScanResultId != null &&
                        archiveScanResults.Contains(file.ScanResultId))
                        file.ExtractedFiles = archiveScanResults[file.ScanResultId];
                }
            }

            // This is the object PaginateObjects returned, with its items changed in place.
            return pagedFiles;
        }
    }
}
