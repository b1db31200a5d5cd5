/*
 * Resolves the downloader for a download by looking up the keyed services of the container, with
 * the download's protocol value as the key.
 */
using jalridex.mdcs.common;
using Mddso.Common.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Picks the downloader registered under the download information's protocol.
/// </summary>
public class ObjectDownloaderFactory(IServiceProvider serviceProvider) : IObjectDownloaderFactory
{
    public IObjectDownloader GetDownloader(DownloadObjectInformation downloadInformation)
    {
        // GetKeyedService gives null when nothing is registered under the key. The ?? turns that
        // into a NotSupportedException naming the protocol, so callers never receive a null
        // downloader.
        return serviceProvider.GetKeyedService<IObjectDownloader>(downloadInformation.Protocol)
            ?? throw new NotSupportedException($"No downloader registered for protocol {downloadInformation.Protocol}.");
    }
}
