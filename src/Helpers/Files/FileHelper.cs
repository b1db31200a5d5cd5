/*
 * Splits one scan's files, processed files, archive files and archive scan results into fixed-size
 * pages, and returns one unawaited fetch task per page along with the page's start index and batch
 * size, so the caller decides how to await them. Each batch method first asks a repository for a
 * total count. It then steps startIndex by batchSize until it passes that count. Three one-line
 * methods forward streaming and lookup calls to the advanced repository.
 * StreamArchiveFileWithScanResultPages instead fetches pages one after another until a page is
 * empty or the repository reports no more items.
 */
using Google.Protobuf.WellKnownTypes;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using System.Runtime.CompilerServices;

namespace Mddso.Common.Helpers.Files
{
    public class FileHelper : IFileHelper
    {
        private readonly IFileAdvancedRepository _fileAdvancedRepository;
        private readonly IFileRepository _fileRepository;

        public FileHelper(IFileAdvancedRepository fileAdvancedRepository, IFileRepository fileRepository)
        {
            _fileAdvancedRepository = fileAdvancedRepository;
            _fileRepository = fileRepository;
        }

        /// <summary>
        /// Builds one task per page of all the scan's files, addressed by StartIndex and BatchSize
        /// rather than by a page number. For 25 files and batchSize 10, the loop produces start
        /// indexes 0, 10 and 20, which is three tasks and matches the list capacity Ceiling(2.5) =
        /// 3. A scan with no files returns an empty list.
        /// </summary>
        public async Task<List<FileBatchTasks>> GetFileBatchTasks(string scanId, int batchSize, CancellationToken cancellationToken)
        {

            // Step 1: Get total count of files; the filtered count stops past 10000, so the scan's
            // files are counted in full here.
            long totalFiles = await _fileRepository.GetTotalFilesCountByScanId(scanId, cancellationToken);

            // Step 2: Create tasks for each batch
            var tasks = new List<FileBatchTasks>((int)System.Math.Ceiling(totalFiles / (double)batchSize));

            // The filter and sort are built once and passed to every page's enumeration filter, so
            // only StartIndex differs between pages.
            var fileFilter = new CustomFileFilter
            {
                ScanIdFilter = [scanId],
            };
            var fileSort = new CustomFileSort(null, null);

            int startIndex = 0;
            // batchSize must be positive for the loop to advance. The int index is compared
            // against a long count.
            while (startIndex < totalFiles)
            {

                var fileFilterForPage = new FileEnumerationFilter
                (
                    StartIndex: startIndex,
                    BatchSize: batchSize,
                    CustomFileFilter: fileFilter,
                    CustomFileSort: fileSort
                );

                // The index is advanced before the task record is built, so the record reads
                // StartIndex back from fileFilterForPage, which still holds the value this page
                // was built with.
                startIndex += batchSize;


                // The repository call is made here and not awaited. The continuation turns the
                // result into a list and substitutes an empty list when the result is null, so
                // each page yields a List.
                var fileFetchTask = _fileRepository.GetAllPagedFilteredAndSorted(fileFilterForPage, useIlikeFilter: false, cancellationToken)
                    .ContinueWith(t => t.Result?.ToList() ?? [], cancellationToken);

                tasks.Add(new FileBatchTasks
                {
                    BatchSize = batchSize,
                    StartIndex = fileFilterForPage.StartIndex,
                    FileFetchTask = fileFetchTask
                });
            }

            return tasks;
        }

        /// <summary>
        /// Only processed files of the scan are counted, so the number of pages follows the
        /// processed count. Each page is fetched through GetScanResultsByScanId by a page number
        /// counted from 0.
        /// </summary>
        public async Task<List<FileWithScanResultTasks>> GetFileWithScanResultBatchTasks(string scanId, int batchSize, CancellationToken cancellationToken)
        {
            // Step 1: Get total count of files
            long totalFiles = await _fileRepository.GetTotalFilesCount(new CustomFileFilter
            {
                ScanIdFilter = [scanId],
                ProcessingStateFilter = [ProcessingState.Processed] // <- only get the processed one
            },
            useIlikeFilter: false,
            cancellationToken);

            // Step 2: Create tasks

            var tasks = new List<FileWithScanResultTasks>((int)Math.Ceiling(totalFiles / (double)batchSize));

            int startIndex = 0;
            // pageNumber always equals startIndex / batchSize here. The repository call takes the
            // page number, while the task record keeps the start index.
            int pageNumber = 0; // Used for pagination page number -> not affect by number of tasks
            // Database fetch tasks
            QueryOptions queryOptions = new()
            {
                Page = 0,
                PageSize = batchSize,
                Search = null
            };

            while (startIndex < totalFiles)
            {
                // The with expression produces a copy carrying this page's number and leaves the
                // template's Page at 0, so each call gets its own options.
                var fileFetchTask = _fileAdvancedRepository.GetScanResultsByScanId(
                    scanId,
                    queryOptions with { Page = pageNumber },
                    cancellationToken);

                tasks.Add(new FileWithScanResultTasks
                {
                    BatchSize = batchSize,
                    StartIndex = startIndex,
                    FileFetchTask = fileFetchTask
                });

                startIndex += batchSize;
                pageNumber++;
            }


            return tasks;
        }

        /// <summary>
        /// Uses the same paging as GetFileWithScanResultBatchTasks, with the same processed-files
        /// count deciding how many pages exist. Each page is fetched through
        /// GetArchiveFilesWithScanResultByScanId instead.
        /// </summary>
        public async Task<List<ArchiveFileWithScanResultTasks>> GetArchiveFileWithScanResultTasks(string scanId, int batchSize, CancellationToken cancellationToken)
        {
            // Step 1: Get total count of files
            long totalFiles = await _fileRepository.GetTotalFilesCount(new CustomFileFilter
            {
                ScanIdFilter = [scanId],
                ProcessingStateFilter = [ProcessingState.Processed] // <- only get the processed one
            }, false, cancellationToken);

            // Step 2: Create tasks
            var tasks = new List<ArchiveFileWithScanResultTasks>((int)Math.Ceiling(totalFiles / (double)batchSize));
            int startIndex = 0;
            int pageNumber = 0; // Used for pagination page number -> not affect by number of tasks
            // Database fetch tasks
            QueryOptions queryOptions = new()
            {
                Page = 0,
                PageSize = batchSize,
                Search = null
            };
            while (startIndex < totalFiles)
            {
                // The repository call is made here and its task stored unawaited; the caller
                // awaits FileFetchTask.
                var fileFetchTask = _fileAdvancedRepository.GetArchiveFilesWithScanResultByScanId(
                    scanId,
                    queryOptions with { Page = pageNumber },
                    cancellationToken);

                tasks.Add(new ArchiveFileWithScanResultTasks
                {
                    BatchSize = batchSize,
                    StartIndex = startIndex,
                    FileFetchTask = fileFetchTask
                });
                startIndex += batchSize;
                pageNumber++;
            }
            return tasks;
        }

        /// <summary>
        /// Get archive scan results by scan ID
        /// </summary>
        /// <param name="scanId">The scan ID</param>
        /// <param name="batchSize">The batch size</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>A list of <see cref="ArchiveScanResultTasks"/></returns>
        public async Task<List<ArchiveScanResultTasks>> GetArchiveScanResultTasks(string scanId, int batchSize, CancellationToken cancellationToken)
        {
            // Step 1: Get total count of archive scan results
            long totalScanResults = await _fileAdvancedRepository.CountArchiveScanResults(scanId, cancellationToken);

            // Step 2: Create tasks
            var tasks = new List<ArchiveScanResultTasks>((int)Math.Ceiling(totalScanResults / (double)batchSize));
            // Here the page count comes from CountArchiveScanResults rather than from a file
            // count, so the number of tasks follows the archive scan results. For 0 results, no
            // task is built.
            int startIndex = 0;
            int pageNumber = 0; // Used for pagination page number -> not affect by number of tasks
            // Database fetch tasks
            QueryOptions queryOptions = new()
            {
                Page = 0,
                PageSize = batchSize,
                Search = null
            };

            while (startIndex < totalScanResults)
            {
                // The page number is applied through a with copy, as in the other batch methods,
                // and the task is stored as ResultFetchTask.
                var resultFetchTask = _fileAdvancedRepository.GetArchiveScanResults(
                    scanId,
                    queryOptions with { Page = pageNumber },
                    cancellationToken);

                tasks.Add(new ArchiveScanResultTasks
                {
                    BatchSize = batchSize,
                    StartIndex = startIndex,
                    ResultFetchTask = resultFetchTask
                });

                startIndex += batchSize;
                pageNumber++;
            }
            return tasks;
        }

        /// <summary>
        /// Returns the repository's enumerable directly; this helper adds no paging or batching.
        /// </summary>
        public IAsyncEnumerable<FileStatisticsProjection> StreamFileStatisticsProjections(
            string scanId,
            CancellationToken cancellationToken)
            => _fileAdvancedRepository.StreamFileStatisticsProjectionsByScanId(scanId, cancellationToken);

        public IAsyncEnumerable<SbomInfo> StreamSbomInfo(string scanId, CancellationToken cancellationToken)
            => _fileAdvancedRepository.StreamSbomInfoByScanId(scanId, cancellationToken);

        public Task<List<string>> GetBlockedLicenseIds(string scanId, CancellationToken cancellationToken)
            => _fileAdvancedRepository.GetBlockedLicenseIdsByScanId(scanId, cancellationToken);

        /// <summary>
        /// Fetches pages sequentially, each one only when the caller asks for the next item. The
        /// EnumeratorCancellation attribute lets a token supplied through WithCancellation reach
        /// the repository calls.
        /// </summary>
        public async IAsyncEnumerable<List<ArchiveFileWithScanResult>> StreamArchiveFileWithScanResultPages(
            string scanId,
            int batchSize,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            int pageNumber = 0;

            while (true)
            {
                var result = await _fileAdvancedRepository.GetArchiveFilesWithScanResultByScanId(
                    scanId,
                    new QueryOptions { Page = pageNumber, PageSize = batchSize, Search = null },
                    cancellationToken);

                // result.Items is materialised into a list so the page can be counted and then
                // yielded.
                var items = result.Items.ToList();

                // An empty page ends the stream whatever HasMoreItems says, so a scan with no
                // archive files stops after one call.
                if (items.Count == 0)
                    yield break;

                yield return items;

                // The page is yielded before this check, so the last page that has items is still
                // returned, and no further request is made for a page beyond it.
                if (!result.HasMoreItems)
                    yield break;

                pageNumber++;
            }
        }

    }


    /// <summary>
    /// Holds one page's unawaited file fetch from GetFileBatchTasks, together with the start index
    /// and batch size that page was requested with.
    /// </summary>
    public class FileBatchTasks
    {
        public required int StartIndex { get; init; }
        public required int BatchSize { get; init; }
        public required Task<List<jalridex.mdss.database.common.File>> FileFetchTask { get; init; }
    }
}
