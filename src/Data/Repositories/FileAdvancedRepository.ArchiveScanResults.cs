/*
 * Reads one scan's archive scan results as a single page, using a fresh database context for each
 * call and logging diagnostics about the page before returning it.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;
using File = jalridex.mdss.database.common.File;
using ProcessingState = jalridex.mdss.database.common.ProcessingState;

namespace Mddso.Common.Data.Repositories;

public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
{
    /// <summary>
    /// Returns one page of the archive scan results of every file in the scan whose processing
    /// state is Completed and that has a scan result. Files without a scan result add nothing to the page.
    /// </summary>
    public async Task<PaginatedResult<ArchiveScanResult>> GetArchiveScanResults(string scanId,
        QueryOptions queryOptions, CancellationToken cancellationToken = default)
    {
        // The context is disposed when the method exits, so the awaited pagination must finish
        // inside this scope.
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // The query runs without change tracking, and SelectMany flattens the results across
        // files: two matching files with 3 and 2 archive results give 5 rows before paging; a null
        // ParentId becomes an empty string.
        var result = await context.Files
            .AsNoTracking()
            .Where(file => file.ScanId == scanId && file.ProcessingState == ProcessingState.Completed &&
                           file.ScanResultId != null)
            .SelectMany(file => file.ScanResult.ArchiveScanResults)
            .Select(archiveScanResult => new ArchiveScanResult()
            {
                Id = archiveScanResult.Id,
                ScanResultId = archiveScanResult.ScanResultId,
                ParentId = archiveScanResult.ParentId ?? string.Empty,
                CoreResultString = archiveScanResult.CoreScanResult,
                ResultI = archiveScanResult.ResultI,
                ScanAllResultI = archiveScanResult.ScanAllResultI,
                Vulnerabilities = archiveScanResult.Vulnerabilities,
                HasVulnerability = archiveScanResult.HasVulnerability,
                DlpVerdict = archiveScanResult.DlpVerdict,
                TotalDetections = archiveScanResult.TotalDetections
            })
            .PaginateObjects(queryOptions, cancellationToken);
        // The count covers only the items on the returned page, and the scan id is passed as a
        // delegate rather than a value.
        _logger.LogQueryDiagnostics(result.Items.Count(), queryOptions is not null, () => scanId,
            nameof(GetArchiveScanResults));
        return result;
    }
}
