/*
 * Contract for choosing the extractor that opens one archive format.
 */
namespace Mddso.Common.Services.Interfaces;

public interface IArchiveExtractorFactory
{
    IArchiveExtractor GetExtractor(ArchiveType archiveType);
}
