using Mddso.Common.Models;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Lists the entries of one archive format, each with a stream to read it from.
/// </summary>
public interface IArchiveExtractor
{
    List<FileInArchive> GetFilesInArchive(Archive archive, CancellationToken cancellationToken);
}
