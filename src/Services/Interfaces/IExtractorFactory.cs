/*
 * Contract for choosing the extractor that fits a download result.
 */
namespace Mddso.Common.Services.Interfaces;

public interface IExtractorFactory
{
    IExtractor GetExtractor(DownloadResult downloadResult);
}
