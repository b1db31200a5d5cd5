using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Models;

/// <summary>
/// An archive staged on disk: the file itself, the folder its entries are extracted into, and the
/// open stream the extractor reads. Disposing it closes the stream; the files stay for the clean-up.
/// </summary>
public sealed class Archive : IAsyncDisposable
{
    public required Guid ArchiveId { get; init; }
    public required string ArchivePath { get; init; }
    public required string ExtractionFolderPath { get; init; }
    public required string ArchiveName { get; init; }
    public required ArchiveType ArchiveType { get; init; }
    public required Stream ArchiveStream { get; init; }
    public List<FileInArchive> FilesInArchive { get; set; } = [];

    public ValueTask DisposeAsync() => ArchiveStream.DisposeAsync();
}
