/*
 * Contract for fetching one object as its download information describes it.
 */
using jalridex.mdcs.common;

namespace Mddso.Common.Services.Interfaces;

public interface IObjectDownloader
{
    Task<DownloadResult> DownloadObjectAsync(DownloadObjectInformation downloadInformation, CancellationToken cancellationToken = default);
}
