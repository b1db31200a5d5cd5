/*
 * Presents extracted files and the folders to track through a common disposable base. The
 * archive-backed form builds both lists from its Archive and hands disposal to it.
 */
namespace Mddso.Common.Models;

public abstract class StorageSpecificDiscoveryData;
public abstract class ObjectMetadata;

public abstract class ExtractedContent : IAsyncDisposable
{
    public abstract IReadOnlyList<FileInArchive> Files { get; }
    public abstract IReadOnlyList<string> FoldersToTrack { get; }

    /// <summary>
    /// By default disposal does nothing, so subclasses that hold resources must override it.
    /// </summary>
    public virtual ValueTask DisposeAsync() => ValueTask.CompletedTask;
}

public sealed class ArchiveExtractedContent(Archive archive) : ExtractedContent
{
    public Archive Archive { get; } = archive;

    // Provide read-only snapshots of the underlying collections
    public override IReadOnlyList<FileInArchive> Files => [.. Archive.FilesInArchive];
    /// <summary>
    /// A new one-element list holding the archive's extraction folder is returned on each call.
    /// </summary>
    public override IReadOnlyList<string> FoldersToTrack => [Archive.ExtractionFolderPath];
    
    /// <summary>
    /// Disposing the content disposes the wrapped archive.
    /// </summary>
    public override ValueTask DisposeAsync() => Archive.DisposeAsync();
}
