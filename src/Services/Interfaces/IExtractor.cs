using Mddso.Common.Models;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Turns a download result into content on disk.
/// </summary>
public interface IExtractor
{
    Task<ExtractedContent> Extract(DownloadResult downloadResult, ArchiveType archiveType, CancellationToken cancellationToken);
}
