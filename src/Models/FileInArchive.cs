/*
 * Describes one extracted file: its required name, paths, size and owning archive id. Status and
 * hash can be set later, and subclasses supply the stream.
 */
namespace Mddso.Common.Models;

public abstract class FileInArchive
{
    public abstract Stream FileStream { get; set; }

    public required string FileName { get; set; }
    public required string FilePath  { get; set; }
    public required string PathOnDisk { get; set; }
    public required long FileSize { get; set; }
    public required Guid ArchiveId { get; set; }

    public ExtractionStatus Status { get; set; }
    public string? Hash { get; set; }
}
