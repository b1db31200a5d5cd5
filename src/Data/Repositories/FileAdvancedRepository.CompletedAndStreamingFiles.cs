/*
 * Reads file rows for two queries. Each opens its own short-lived context from _contextFactory and
 * disposes it when the query ends. One looks up a single completed file together with its core
 * scan result text. The other lists a scan's files that are still in the Streaming state, page by
 * page. Both queries are no-tracking and project into result types, so the objects they return are
 * detached from the context.
 */
using System.Linq.Expressions;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;
using ProcessingState = jalridex.mdss.database.common.ProcessingState;

namespace Mddso.Common.Data.Repositories;

public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
{
    /// <summary>
    /// Returns null when the id matches no row, the file is not Completed, or it has no scan result
    /// yet.
    /// </summary>
    public async Task<FileWithScanResult?> GetFileScanResultAsync(string fileId, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fileId);
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        // The ScanResultId filter keeps only files that are linked to a scan result, which is what
        // the ScanResult navigation read in the projection relies on.
        var expression =
            from file in context.Files.AsNoTracking()
            where file.Id == fileId &&
                  file.ProcessingState == ProcessingState.Completed &&
                  file.ScanResultId != null
            select new FileWithScanResult
            {
                Id = file.Id,
                Hash = file.Hash,
                Size = file.Size,
                Name = file.Name,
                ScanId = file.ScanId,
                Path = file.Path,
                PathForDisplay = file.PathForDisplay,
                CoreResultString = file.ScanResult!.CoreScanResult,
                ProcessingState = file.ProcessingState,
                StartTime = file.StreamingStartedTime
            };

        return await expression.FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<List<FileBase>> GetStreamingFilesByScanIdAsync(string scanId, QueryOptions queryOptions, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(scanId);
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        var expression =
            from file in context.Files.AsNoTracking()
            where file.ScanId == scanId && file.ProcessingState == ProcessingState.Streaming
            select new FileBase
            {
                Id = file.Id,
                OriginalFilePath = file.OriginalFilePath,
                Hash = file.Hash,
                Size = file.Size,
                FileType = file.FileType,
                Name = file.Name,
                ScanId = file.ScanId,
                Path = file.Path,
                PathForDisplay = file.PathForDisplay,
                TmpFileName = file.TmpFileName,
                ProcessingState = file.ProcessingState,
                StartTime = file.StreamingStartedTime,
                ReceiveState = file.ReceiveState
            };

        var paginatedResult = await expression
            .ToPaginatedListAsync(
                queryOptions.Skip,
                queryOptions.Take ?? int.MaxValue,
                cancellationToken)
            .ConfigureAwait(false);

        // Only the items are returned, and any other data the paginated result carries is dropped.
        var files = paginatedResult.Items;
        return files;
    }
}
