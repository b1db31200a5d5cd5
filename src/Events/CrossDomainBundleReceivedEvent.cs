/*
 * Carries a received cross-domain bundle as an event-bus message, with the protocol, service
 * address, transmission id, low-side storage, credentials, repository and reference.
 */
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public class CrossDomainBundleReceivedEvent : EventBusInternalMessage
{
    public required ProtocolType ProtocolType { get; init; }
    public required string ServiceAddress { get; init; }
    public required string TransmissionId { get; init; }
    public required string LowsideStorageName { get; init; }
    public required string Credentials { get; init; }
    public required string RepositoryName { get; init; }
    public required string Reference { get; init; }
    /// <summary>
    /// This is the only optional member; every other property must be set in the object
    /// initializer.
    /// </summary>
    public string? Organization { get; init; }
}
