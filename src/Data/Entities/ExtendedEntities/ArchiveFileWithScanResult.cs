/*
 * Extends a scanned-file record with scan results for files extracted from it.
 */
namespace Mddso.Common.Data.Entities.ExtendedEntities;

public class ArchiveFileWithScanResult : FileWithScanResult
{
    public IEnumerable<ArchiveScanResult>? ExtractedFiles { get; set; }
}
