/*
 * Records, per scan ID, the file and folder paths a scan leaves on local disk, and deletes them
 * later. TrackFile and TrackFolder add paths to an entry created on first use. Remove deletes one
 * scan's paths at once. CleanupLeftovers walks every tracked scan and deletes only those whose
 * stored state is neither Running nor Paused. Both take the entry out of the dictionary before
 * deleting, so a path that fails is logged but never tried again, and all tracking lives only in
 * this object's memory.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.core.infrastructure;
using System.Collections.Concurrent;

namespace Mddso.Common.Services.Classes;


public class ResourceTracker : IResourceTracker
{
    private IScanRepository _repository; 
    private ILogger<ResourceTracker> _logger;

    /// <summary>
    /// Keyed by scan ID; the bags inside accept concurrent adds, and a path added twice is kept
    /// twice.
    /// </summary>
    private readonly ConcurrentDictionary<string, ScanResources> _resources;

    public ResourceTracker(IScanRepository scanRepository, ILogger<ResourceTracker> logger)
    {
        _repository = scanRepository;
        _logger = logger;
        _resources = new ConcurrentDictionary<string, ScanResources>();
    }

    public void TrackFile(string scanId, string filePath)
    {
        // If this scan's entry was already removed, a fresh entry is started, so paths tracked
        // after a Remove wait for the next removal or cleanup.
        var resources = GetOrCreate(scanId);
        resources.Files.Add(filePath);

        _logger.LogDebug("Tracking file {FilePath} for scan {ScanId}", filePath, scanId);
    }

    public void TrackFolder(string scanId, string folderPath)
    {
        var resources = GetOrCreate(scanId);
        resources.Folders.Add(folderPath);

        _logger.LogDebug("Tracking folder {FolderPath} for scan {ScanId}", folderPath, scanId);
    }

    public Task Remove(string scanId, CancellationToken cancellationToken = default)
    {
        // TryRemove lets only one caller, here or in CleanupLeftovers, take an entry, so its paths
        // are deleted once; the deletion result is not passed back.
        if (!_resources.TryRemove(scanId, out var resources))
        {
            _logger.LogWarning("No resources tracked for scan {ScanId}", scanId);
            return Task.CompletedTask;
        }

        DeleteResources(scanId, resources);
        return Task.CompletedTask;
    }

    public async Task<int> CleanupLeftovers(CancellationToken cancellationToken = default)
    {
        // The keys are copied first, so entries added or removed during the awaits below do not
        // change this pass.
        var allScanIds = _resources.Keys.ToList();
        if (allScanIds.Count == 0)
        {
            _logger.LogInformation("No tracked resources to clean up.");
            return 0;
        }

        int deleted = 0;
        int skipped = 0;
        int failed = 0;

        _logger.LogInformation("Checking {Count} tracked scans for cleanup", allScanIds.Count);

        foreach (var scanId in allScanIds)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var scan = await _repository.GetById(scanId, cancellationToken);

            // A scan missing from the repository is skipped like an active one, so its paths stay
            // tracked for a later call.
            if (scan == null || scan.ScanningState == ScanningState.Running || scan.ScanningState == ScanningState.Paused)
            {
                skipped++;
                _logger.LogDebug("Skipping cleanup for scan {ScanId}: state is {State}", scanId, scan?.ScanningState.ToString() ?? "unknown");
                continue;
            }

            // Remove may have taken the entry while the repository was queried; such a scan counts
            // in none of the totals.
            if (!_resources.TryRemove(scanId, out var resources))
                continue;

            bool success = DeleteResources(scanId, resources);
            if (success)
            {
                deleted++;
                continue;
            }

            failed++;
        }

        _logger.LogInformation("Cleanup finished. Deleted: {Deleted}, Skipped: {Skipped}, Failed: {Failed}, Total: {Total}", deleted, skipped, failed, allScanIds.Count);
        return deleted;
    }

    /// <summary>
    /// Returns false if deleting any path threw, while a path already gone only logs a warning and
    /// still counts as success. Files go first, so a file inside a tracked folder is deleted on its
    /// own instead of being reported missing after the folder's recursive delete.
    /// </summary>
    private bool DeleteResources(string scanId, ScanResources resources)
    {
        bool success = true;

        foreach (var file in resources.Files)
        {
            try
            {
                if (File.Exists(file))
                    File.Delete(file);
                else
                    _logger.LogWarning("File not found during cleanup: {File} for scan {ScanId}", file, scanId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to delete file {File} for scan {ScanId}", file, scanId);
                success = false;
            }
        }

        foreach (var folder in resources.Folders)
        {
            try
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                else
                    _logger.LogWarning("Folder not found during cleanup: {Folder} for scan {ScanId}", folder, scanId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to delete folder {Folder} for scan {ScanId}", folder, scanId);
                success = false;
            }
        }

        return success;
    }

    private ScanResources GetOrCreate(string scanId)
    {
        // GetOrAdd may run the factory more than once under contention, but only one entry is
        // stored and every caller gets that one.
        return _resources.GetOrAdd(scanId, _ => new ScanResources(
            new ConcurrentBag<string>(),
            new ConcurrentBag<string>()
        ));
    }

    private sealed record ScanResources(
    ConcurrentBag<string> Files,
    ConcurrentBag<string> Folders
);
}
