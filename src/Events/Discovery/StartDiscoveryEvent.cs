/*
 * Discovery start message for a scan, built on the log-message base rather than
 * EventBusInternalMessage.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public sealed class StartDiscoveryEvent : EventBusInternalLogMessage
{
    public required string ScanId { get; init; }
    public required DiscoveryInformation DiscoveryInformation { get; init; }
}
