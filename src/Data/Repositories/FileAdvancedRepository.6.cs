using Google.Protobuf.Collections;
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
        /// <summary>
        /// Returns one page of completed files from a scan that already have a scan result. The
        /// context is created and disposed here, so the returned FileBase objects are detached
        /// copies.
        /// </summary>
        public async Task<List<FileBase>> GetFilesByScanIdAsync(string scanId, QueryOptions? queryOptions = null,
            CancellationToken cancellationToken = default)
        {
            // Fails fast when the caller has already cancelled, before a context is opened.
            cancellationToken.ThrowIfCancellationRequested();
            // A fresh context per call keeps this method independent of any context the caller
            // holds.
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            // Start with the base query
            var query = context.Files.AsNoTracking()
                .Where(file => file.ScanId == scanId
                               && (int)file.ProcessingState == (int)ProcessingState.Completed
                               && file.ScanResultId != null);

            // Apply filter from QueryOptions
            // Apply filters based on QueryOptions
            if (queryOptions?.Search != null)
            {
                // The search is a case-sensitive substring match on the name as the provider
                // translates Contains. It is applied only when Search is non-null, so an empty
                // string still adds the filter.
                query = query.Where(file => file.Name.Contains(queryOptions.Search));
            }

            // Files are ordered by the verdict value, highest first, before paging. This keeps
            // pages stable against the verdict order, but ties between equal verdicts have no
            // defined order.
            return (await query.OrderByDescending(file => file.ScanResult.ResultI)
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

        /// <summary>
        /// The caller supplies and owns the context, and it must stay alive until the returned task
        /// finishes. The predicate selects the files, and the projection loads each file's scan
        /// result with file type, archive entries, vulnerabilities and per-engine results.
        /// </summary>
        public async Task<PaginatedResult<FileWithScanResult>> GetFileWithScanResultsAsync(
            FilesDbContext context,
            System.Linq.Expressions.Expression<Func<File, bool>> filterPredicate, QueryOptions? queryOptions = null,
            CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before the query is built, so a cancelled call never touches
            // the context.
            cancellationToken.ThrowIfCancellationRequested();
            var query = context.Files.AsNoTracking().Where(filterPredicate).Include(file => file.ScanResult)
                .Include(file => file.ScanResult.FileTypeEngineScanResult)
                .Include(file => file.ScanResult.ArchiveScanResults)
                .Include(file => file.ScanResult.VulnerabilityProcessesScanResult)
                .Include(file => file.ScanResult.MultiScanResults)
                .ThenInclude(file => file.ScanResult)
                .Include(file => file.ScanResult.MultiScanResults)
                .ThenInclude(file => file.ScanResult.FileTypeEngineScanResult)
                .Include(file => file.ScanResult.MultiScanResults)
                .ThenInclude(file => file.ScanResult.ArchiveScanResults)
                .Include(file => file.ScanResult.MultiScanResults)
                .ThenInclude(file => file.ScanResult.VulnerabilityProcessesScanResult)
               .Include(file => file.ScanResult.MultiScanResults)
                .ThenInclude(file => file.ScanResult.ArchiveScanResult).
                Select(file => new FileWithScanResult
                {
                    Id = file.ScanResult != null ? file.ScanResult.Id : null,
                    ResultI = file.ScanResult.ResultI,
                    SecondLayerThreatType = file.ScanResult != null ? file.ScanResult.SecondLayerThreatType : null,
                    FlaggedBy =
                        file.ScanResult.FlaggedBy ?? new RepeatedField<FlaggedBy>(), // Ensure it's not a CacheList
                    FileTypeEngineScanResult = file.ScanResult.FileTypeEngineScanResult != null
                        ? new FileTypeEngineScanResult
                        {
                            Extension = file.ScanResult.FileTypeEngineScanResult.Extension,
                            Mime = file.ScanResult.FileTypeEngineScanResult.Mime,
                            Name = file.ScanResult.FileTypeEngineScanResult.Name,
                        }
                        : null, // Set to null if the navigation property is not loaded

                    ArchiveScanResults = file.ScanResult.ArchiveScanResults != null
                        ? file.ScanResult.ArchiveScanResults.Select(x =>
                            new ArchiveScanResult
                            {
                                Name = x.Name,
                                ResultI = x.ResultI,
                                ScanId = x.ScanId,
                                ThreatType = x.ThreatType,
                                ProcessingTime = x.ProcessingTime,
                                Hash = x.Hash,
                                Path = x.Path
                            }).ToList()
                        : null,
                    VulnerabilityResultI = file.ScanResult.VulnerabilityResultI,
                    VulnerabilityProcessesScanResult = file.ScanResult.VulnerabilityProcessesScanResult != null
                        ? file.ScanResult.VulnerabilityProcessesScanResult.Select(x =>
                            new VulnerabilityProcessesScanResult
                            {
                                ScanResultId = x.ScanResultId,
                                ApplicationVendorFamily = x.ApplicationVendorFamily,
                                Version = x.Version,
                                VulnerabilityDescriptionLink = x.VulnerabilityDescriptionLink
                            }).ToList()
                        : null,
                    MultiScanResults = file.ScanResult.MultiScanResults != null ? file.ScanResult.MultiScanResults
                        .Select(x => new MultiScanResultExtend
                        {
                            Id = x.Id,
                            ScannedTime = x.ScannedTime,
                            DefinitionTimestamp = x.DefinitionTimestamp,
                            ScanDetails = new ScanResultExtended
                            {
                                ScanDetails = GetScanResults(x.ScanResult)
                            }
                        }).ToList() : [],
                    Name = file.Name,
                    Size = file.Size,
                    PathForDisplay = file.PathForDisplay,
                    ScanId = file.ScanId,
                    DataId = file.DataId

                });

            // Only paging execution is guarded. Building the query above runs no SQL, so it cannot
            // fail on the database.
            try
            {
                // The query runs here, and the Select projection decides the loaded columns.
                // MultiScanResults falls back to an empty list while the other collections fall
                // back to null.
                return await query.PaginateObjects(queryOptions, cancellationToken);

            }
            catch (Exception e)
            {
                // The message template is built from an interpolated string, so the time, type and
                // method names are fixed into the template text. Only the error, predicate and
                // query options are passed as structured arguments.
                _logger.LogError(e, $"{DateTime.Now}|{GetType().FullName}.{nameof(GetFileWithScanResultsAsync)}|error: {{Error}}|{nameof(filterPredicate)}: {{{nameof(filterPredicate)}}}|{nameof(queryOptions)}: {{{nameof(queryOptions)}}}", e.Message, filterPredicate, queryOptions);

                // On failure the same query is re-run with Take(0), so the caller gets an empty
                // page with its paging shape instead of an exception. If the failure came from the
                // database itself, this second call can throw too.
                return await query.Take(0).PaginateObjects(queryOptions, cancellationToken);//when error we return empty query.
            }

        }
    }
}
