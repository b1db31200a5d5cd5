/*
 * Carries a file row joined with its scan result for the advanced file queries. Unlike FileBase,
 * Id, Hash, Path and IsArchive are nullable here, and the result fields sit beside the file's own.
 */
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// A scanned file with its scan result, as the advanced file queries read it.
/// </summary>
public class FileWithScanResult
{
    public string? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string ScanId { get; set; } = string.Empty;
    public string? StorageId { get; set; }
    public string? MimeType { get; set; }
    public long Size { get; set; }
    public string? Hash { get; set; }
    public string? Path { get; set; }
    public string? PathForDisplay { get; set; }
    public bool? IsArchive { get; set; }
    public int Status { get; set; }
    public string? ProcessInfo { get; set; }
    public ProcessingState ProcessingState { get; set; }
    public DateTime? StartTime { get; set; }
    public short ProgressScan { get; set; }
    public string? ScanResultId { get; set; }
    /// <summary>
    /// Nullable, like ScanResultId, so a file without a scan result still maps to a row.
    /// </summary>
    public CoreScanResult? ScanResult { get; set; }
    public string? CoreResultString { get; set; }
    public string? CoreEnginesHash { get; set; }
}
