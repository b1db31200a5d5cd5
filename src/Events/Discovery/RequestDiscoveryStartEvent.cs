/*
 * Request to begin discovery, carrying scan and storage metadata strings plus the mode-specific
 * discovery information.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public sealed class RequestDiscoveryStartEvent : EventBusInternalMessage
{
    public required string ScanMetadata { get; init; }
    public required string StorageMetadata { get; init; }
    public required DiscoveryInformation DiscoveryInformation { get; init; }
}
