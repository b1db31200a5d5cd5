using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities.ExtendedEntities;
using jalridex.mdss.database.common;
using ArchiveScanResult = Mddso.Common.Data.Entities.ExtendedEntities.ArchiveScanResult;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Repository for advanced file operations with related entity queries.
/// </summary>
public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
{
    /// <summary>
    /// Gets a single file with its scan result and archive scan results projected into DTOs.
    /// Uses LINQ projection to optimize database query - only selects needed fields.
    /// Only returns files with ProcessingState = Completed and ScanResultId is not null.
    /// Navigation: File → ScanResult → ArchiveScanResults
    /// </summary>
    public async Task<ArchiveFileWithScanResult?> GetFileWithArchiveScanResultsProjectedAsync(
        string fileId,
        CancellationToken cancellationToken = default)
    {
        // Null, empty or whitespace ids throw before any context is created, so no query runs for
        // them.
        ArgumentException.ThrowIfNullOrWhiteSpace(fileId);
        cancellationToken.ThrowIfCancellationRequested();

        // Each call opens and disposes its own short-lived context from the factory, so the
        // repository holds no context state between calls.
        await using var context = await factory.CreateDbContextAsync(cancellationToken);

        // The filter returns null for unknown ids and for files not yet completed or without a
        // scan result; a file that exists but is still processing looks the same as a missing one.
        // The projection is translated to SQL, so only the listed columns are read and no entities
        // are tracked. A missing ParentId on an extracted file becomes an empty string, not null.
        return await context.Files
            .AsNoTracking()
            .Where(file => file.Id == fileId && file.ProcessingState == ProcessingState.Completed && file.ScanResultId != null)
            .Select(file => new ArchiveFileWithScanResult
            {
                Id = file.Id,
                Hash = file.Hash,
                Size = file.Size,
                Name = file.Name,
                ScanId = file.ScanId,
                Path = file.Path,
                PathForDisplay = file.PathForDisplay,
                CoreResultString = file.ScanResult.CoreScanResult,
                ExtractedFiles = file.ScanResult!.ArchiveScanResults != null ? file.ScanResult.ArchiveScanResults.Select(archiveScanResult => new ArchiveScanResult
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
                }) : null!,
                ProcessingState = file.ProcessingState,
                StartTime = file.StreamingStartedTime
            })
            .FirstOrDefaultAsync(cancellationToken);
    }
}
