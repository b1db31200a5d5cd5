/*
 * Event-bus message pairing a scan id with the discovery information of an object.
 */
using Mddso.Common.Events.Discovery;

using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.WebHooks;

[Serializable]
public sealed class WebHookDiscoveryObjectEvent : EventBusInternalMessage
{
    public required string ScanId { get; init; }
    public required ObjectDiscoveryInformation DiscoveryInformation { get; init; }
}
