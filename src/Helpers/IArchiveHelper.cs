using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Helpers;

/// <summary>
/// Stages a downloaded archive on disk and extracts its entries next to it.
/// </summary>
public interface IArchiveHelper
{
    Task<Archive> CreateArchive(StreamDownloadResult downloadResult, ArchiveType archiveType, CancellationToken cancellationToken);
    Task ExtractFilesInArchive(Archive archive, CancellationToken cancellationToken);
    void DeleteArchive(Guid archiveId);
    Task ExtractFile(FileInArchive file, CancellationToken cancellationToken);
}
