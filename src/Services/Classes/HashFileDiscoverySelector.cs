using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.database.common;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Selector of the Git categories. A repository object keeps its path and its Git object hash from
/// one scan to the next, so an object scanned at the same path with the same hash fewer than
/// daysBeforeRescan whole days ago is not scanned again: a completed skipped File row carrying the
/// earlier result is written for it instead, as the reuse-cache selector does.
/// </summary>
public class HashFileDiscoverySelector(
    IScanRepository scanRepository,
    IFileRepository fileRepository,
    ILogger<HashFileDiscoverySelector> logger) : IFileDiscoverySelector
{
    public async Task<List<ObjectDiscoveryFinishedEvent>> SelectFilesForDiscovery(List<ObjectDiscoveryFinishedEvent> filesInCurrentScan,
        string scanId, int daysBeforeRescan, CancellationToken cancellationToken = default)
    {
        ScanCompositeProjectionSql? currentScan = null;
        var toScan = new List<ObjectDiscoveryFinishedEvent>();
        foreach (var discoveredObject in filesInCurrentScan)
        {
            var objectInformation = discoveredObject.ObjectInformation;
            var previous = string.IsNullOrWhiteSpace(objectInformation.Hash)
                ? null
                : await fileRepository.GetByPathAndHash(objectInformation.Path, objectInformation.Hash, cancellationToken);

            // Only a row that was really scanned counts: the age of a skipped row would restart the
            // rescan period each time it is reused.
            if (previous?.ScanResult is not { } result || previous.SkippedScan
                || DateTime.UtcNow.Subtract(previous.ScanCompletedTime).Days >= daysBeforeRescan)
            {
                toScan.Add(discoveredObject);
                continue;
            }

            currentScan ??= await scanRepository.GetById(scanId, cancellationToken)
                ?? throw new InvalidOperationException($"Scan with id {scanId} not found!");
            await fileRepository.AddFile(ReuseCacheDiscoverySelector.BuildSkippedFile(discoveredObject, scanId, currentScan, result), cancellationToken);
        }

        logger.LogInformation("Reused {ReusedCount} of {TotalCount} discovered objects scanned earlier at the same path and hash for scan {ScanId}.",
            filesInCurrentScan.Count - toScan.Count, filesInCurrentScan.Count, scanId);
        return toScan;
    }
}
