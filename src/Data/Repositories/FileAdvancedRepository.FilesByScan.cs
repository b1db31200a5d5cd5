/*
 * Returns one page of a scan's finished files as lightweight FileBase objects, read without change
 * tracking from a database context opened for this call alone. Only files in the Completed state
 * that already have a scan result are included, optionally narrowed by a name search. They are
 * sorted by ResultI and then Id, and the projection runs in the database. PaginateObjects applies
 * the paging from queryOptions, and only its Items are returned.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.database.common;
using File = jalridex.mdss.database.common.File;
using FileBase = Mddso.Common.Data.Entities.ExtendedEntities.FileBase;

namespace Mddso.Common.Data.Repositories
{
    public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
    {
        public async Task<List<FileBase>> GetFilesByScanId(string scanId, QueryOptions? queryOptions = null,
            CancellationToken cancellationToken = default)
        {
            // Stops before any database context is opened if the caller has already cancelled.
            cancellationToken.ThrowIfCancellationRequested();
            // The context is disposed when the method returns, which is after the awaited
            // pagination has run the query, so the results no longer depend on it.
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            // Start with the base query
            var query = context.Files.AsNoTracking()
                .Where(file => file.ScanId == scanId
                               && file.ProcessingState == ProcessingState.Completed
                               && file.ScanResultId != null);

            // Apply filter from QueryOptions
            // Apply filters based on QueryOptions
            if (queryOptions?.Search != null)
            {
                // The lambda captures queryOptions, and the null check above guarantees that
                // Search is set whenever this filter is added.
                query = query.Where(file => file.Name.Contains(queryOptions.Search));
            }

            // Files are ordered by the verdict value, highest first, before paging; ties between
            // equal verdicts are broken by Id, so pages neither repeat nor skip a file.
            return (await query.OrderByDescending(file => file.ScanResult.ResultI).ThenBy(file => file.Id)
                .Select(file => new FileBase
                {
                    Id = file.Id,
                    IsArchive = file.ScanResult.ArchiveScanResults != null && file.ScanResult.ArchiveScanResults.Any(),
                    Hash = file.Hash,
                    Size = file.Size,
                    Name = file.Name,
                    ScanId = file.ScanId,
                    Path = file.Path,
                    PathForDisplay = file.PathForDisplay,
                    ProcessingState = file.ProcessingState,
                    StartTime = file.StreamingStartedTime
                }).PaginateObjects(queryOptions, cancellationToken)).Items.ToList();
        }
    }
}
