/*
 * Message for one discovered object. It pairs the object's information and download details with
 * the scan id and with whether it came from discovery or rediscovery.
 */
using Mddso.Common.Models;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public sealed class ObjectDiscoveryFinishedEvent : EventBusInternalMessage
{
    public required string ScanId { get; init; }
    public required ObjectInformation ObjectInformation { get; init; }
    public required DownloadObjectInformation DownloadObjectInformation { get; init; }
    public required ObjectDiscoveryType ObjectDiscoveryType { get; init; }
}
