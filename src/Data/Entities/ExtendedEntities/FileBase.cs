using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// The plain fields of a scanned file, without its scan result.
/// </summary>
public class FileBase
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string ScanId { get; set; } = string.Empty;
    public string Hash { get; set; } = string.Empty;
    public long Size { get; set; }
    public string Path { get; set; } = string.Empty;
    public string? PathForDisplay { get; set; }
    public bool IsArchive { get; set; }
    public ProcessingState ProcessingState { get; set; }
    public DateTime? StartTime { get; set; }
}
