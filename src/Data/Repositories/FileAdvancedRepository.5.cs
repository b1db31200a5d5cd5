using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Data.Repositories;

public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
{
    /// <summary>
    /// Returns one page of the archive scan results of every file in the scan whose processing
    /// state is 3 and that has a scan result. Files without a scan result add nothing to the page.
    /// </summary>
    public async Task<PaginatedResult<ArchiveScanResult>> GetArchiveScanResults(string scanId,
        QueryOptions queryOptions, CancellationToken cancellationToken = default)
    {
        // The context is disposed when the method returns, so the page must be fully loaded by
        // PaginateObjects before this point.
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // No tracking is needed because the rows are projected into new objects and never saved.
        var result = await context.Files
            .AsNoTracking()
            .Where(file => file.ScanId == scanId && (int)file.ProcessingState == 3 &&
                           file.ScanResultId != null)
            .SelectMany(file => file.ScanResult.ArchiveScanResults)
            .Select(archiveScanResult => new ArchiveScanResult()
            {
                Id = archiveScanResult.Id,
                ScanResultId = archiveScanResult.ScanResultId,
                ParentId = archiveScanResult.ParentId ?? string.Empty,
                CoreResultString = archiveScanResult.CoreScanResult,
                ResultI = archiveScanResult.ResultI,
                ScanAllResultI = (int)archiveScanResult.ScanAllResultI,
                Vulnerabilities = (int?)archiveScanResult.Vulnerabilities,
                HasVulnerability = archiveScanResult.HasVulnerability,
                DlpVerdict = (long?)archiveScanResult.DlpVerdict,
                TotalDetections = (int?)archiveScanResult.TotalDetections
            })
            .PaginateObjects(queryOptions, cancellationToken);
        // The scan id is passed as a delegate, so it is only evaluated if the diagnostics are
        // actually written.
        _logger.LogQueryDiagnostics(result.Items.Count(), queryOptions is not null, () => scanId,
            nameof(GetArchiveScanResults));
        return result;
    }

    /// <summary>
    /// Returns null when no file has the given id. The Include has no effect, because the Select
    /// builds its own shape and reads the scan result columns directly.
    /// </summary>
    public async Task<FileWithScanResult?> SelectOneByIdAsync(string fileId,
        CancellationToken cancellationToken = default)
    {
        // A fresh context is created for each call, so the result holds no references to a live
        // context.
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Null state, status and filter columns become the zero value of their enum through
        // GetValueOrDefault. A null CreatedDate or UpdatedDate makes the cast throw once the value
        // is read. The id filter is applied after the projection, against the projected Id, which
        // is file.Id.
        return await context.Set<File>()
            .Include(d => d.ScanResult)
            .Select(file => new FileWithScanResult
            {
                Id = file.Id,
                Index = file.Index,
                ScanId = file.ScanId,
                ProcessorfileId = file.ProcessorfileId,
                FileName = file.FileName,
                FileLocation = file.FileLocation,
                State = (FileProcessingState)file.ProcessingState.GetValueOrDefault(),
                RefId = file.RefId,
                StorageId = file.StorageId,
                StorageType = file.StorageType,
                StorageLocation = file.StorageLocation,
                OriginalStorageId = file.OriginalStorageId,
                OriginalLocation = file.OriginalLocation,
                FileType = file.FileType,
                FileSize = file.FileSize,
                FileStatus = (FileStatus)file.FileStatus.GetValueOrDefault(),
                CommonResult = file.CommonResult,
                CommonStatus = (EngineStatus)file.CommonStatus.GetValueOrDefault(),
                CdrResult = file.CdrResult,
                CdrStatus = (EngineStatus)file.CdrStatus.GetValueOrDefault(),
                Hash = file.Hash,
                CreatedDate = (DateTime)file.CreatedDate,
                UpdatedDate = (DateTime)file.UpdatedDate,
                ScanResult =  file.ScanResultId != null ? new CoreScanResult()
                {
                    Id = file.ScanResult.Id,
                    CoreScanResult = file.ScanResult.CoreScanResult,
                    ResultI = file.ScanResult.ResultI,
                    ScanAllResultI = (int?)file.ScanResult.ScanAllResultI,
                    Vulnerabilities = (int?)file.ScanResult.Vulnerabilities,
                    HasVulnerability = file.ScanResult.HasVulnerability,
                    DlpVerdict = (long?)file.ScanResult.DlpVerdict,
                    TotalDetections = (int?)file.ScanResult.TotalDetections
                } : null,
                ProcessingTime = file.ProcessingTime,
                FilterType = (FilterType)file.FilterType.GetValueOrDefault(),
                FilterBlockStatus = (FilterBlockStatus)file.FilterBlockStatus.GetValueOrDefault(),
                FilterData = file.FilterData,
                CdrLog = file.CdrLog,
                CvtArtifactExtensionId = file.CvtArtifactExtensionId,
                CvtArtifactStorageLocation = file.CvtArtifactStorageLocation,
                CvtCrossMatchKey = file.CvtCrossMatchKey
            })
            .FirstOrDefaultAsync(file => file.Id == fileId, cancellationToken);
    }
}
