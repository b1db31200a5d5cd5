/*
 * Maps an ArchiveType to an archive extractor: Zip yields a new ZipArchiveExtractor on every call,
 * and any other value throws NotSupportedException.
 */
using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Services.Classes;

public class ArchiveExtractorFactory : IArchiveExtractorFactory
{
    public IArchiveExtractor GetExtractor(ArchiveType archiveType)
    {
        return archiveType switch
        {
            ArchiveType.Zip => new ZipArchiveExtractor(),
            _ => throw new NotSupportedException($"Archive type {archiveType} is not supported")
        };
    }
}
