/*
 * Holds a pending fetch of one page of archive files with scan results, together with its start
 * index and batch size; all three must be set at initialization and cannot change afterward.
 */
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Helpers.Files;

public class ArchiveFileWithScanResultTasks
{
    public required int StartIndex { get; init; }
    public required int BatchSize { get; init; }
    public required Task<PaginatedResult<ArchiveFileWithScanResult>> FileFetchTask { get; init; }
}
