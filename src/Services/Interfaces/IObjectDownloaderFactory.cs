/*
 * Contract that ObjectDownloaderFactory fulfils by a protocol-keyed service lookup.
 */
using jalridex.mdcs.common;

namespace Mddso.Common.Services.Interfaces;

public interface IObjectDownloaderFactory
{
    IObjectDownloader GetDownloader(DownloadObjectInformation downloadInformation);
}
