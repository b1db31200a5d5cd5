/*
 * Asynchronously builds download information for one object from its storage message and its
 * download metadata, with optional cancellation.
 */
using jalridex.mdcs.common;
using Mddso.Common.Enumerators;
using Mddso.Common.Models;
using Mddso.Common.Models.DiscoveryObjects;

namespace Mddso.Common.Events.Interfaces;

public interface IDownloadInformationRetriever
{
    Task<DownloadObjectInformation> Get(DiscoveryStorageMessage storageMessage,
        ObjectDownloadMetadata objectDownloadMetadata,
        CancellationToken cancellationToken = default);
}
