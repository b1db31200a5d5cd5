/*
 * Collects every file of a scan in one of two ways. FetchAllFiles pages through the repository in
 * ascending batches of FilesPerBatch, starting from the full file count and advancing an offset by
 * each batch's size. FetchAllFilesWithScanResult asks the file helper for batch tasks, waits for
 * all of them together and flattens their items into one list.
 */
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using System.Text.Json;
using Mddso.Common.Helpers.Files;
using Mddso.Common.Data.Entities.ExtendedEntities;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Helpers;

public class RemediationHelper<T> : IRemediationHelper<T>
{
    private readonly ILogger<T> _logger;
    private readonly IFileRepository _fileRepository;
    private readonly IFileHelper _fileHelper;
    public const int FilesPerBatch = 100;

    public RemediationHelper(ILogger<T> logger, IFileRepository fileRepository, IFileHelper fileHelper)
    {
        _logger = logger;
        _fileRepository = fileRepository;
        _fileHelper = fileHelper;
    }

    public async Task<List<File>> FetchAllFiles(string scanId, CancellationToken cancellationToken)
    {
        // The filtered count stops past 10000, so the scan's files are counted in full here.
        var remainingFileCount = await _fileRepository.GetTotalFilesCountByScanId(scanId, cancellationToken);
        // The list is presized to the counted total, which the cast requires to fit in an int.
        var files = new List<File>((int)remainingFileCount);

        // Fetch all files in batches
        var startIndex = 0;
        // An empty page ends the loop even while the count is above zero, since files counted
        // before may have been removed meanwhile.
        while (remainingFileCount > 0)
        {
            // Each request takes FilesPerBatch files from startIndex, restricted to this scan,
            // with an ascending sort and no named field.
            FileEnumerationFilter filter = new(
                startIndex,
                FilesPerBatch,
                new CustomFileFilter
                {
                    ScanIdFilter = [scanId],
                },
                new CustomFileSort(null, [SortingOrder.Ascending])
            );

            var filesBatch = await _fileRepository.GetAllPagedFilteredAndSorted(
                filter,
                false,
                cancellationToken);

            // A null batch makes the method return null, not the files gathered so far.
            if (filesBatch == null)
            {
                _logger.LogError(
                    "Unexpected null response from GetAllPagedFilteredAndSorted when there are more files to process.");
                return null;
            }

            var fileCount = filesBatch.Count();
            if (fileCount == 0)
            {
                break;
            }
            // Add the files to the result list
            files.AddRange(filesBatch);

            // Update the remaining count
            remainingFileCount -= fileCount;
            // Advancing by the real batch size keeps the offset correct when a batch is shorter
            // than FilesPerBatch.
            startIndex += fileCount;
        }

        return files;
    }

    public async Task<List<FileWithScanResult>> FetchAllFilesWithScanResult(string scanId, CancellationToken cancellationToken)
    {
        var fileFetchTasks = await _fileHelper.GetFileWithScanResultBatchTasks(scanId, FilesPerBatch, cancellationToken);
        // Batches run concurrently, and any failed task makes WhenAll throw, so no partial list is
        // returned.
        var batches = await Task.WhenAll(fileFetchTasks.Select(f => f.FileFetchTask));
        // Items keep batch order, since WhenAll returns results in the order of the tasks.
        return batches.SelectMany(l => l.Items).ToList();
    }
}
