/*
 * Handles the end of a discovery request asynchronously, given the scan message, the information
 * on how the request finished, and the protocol type.
 */
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;

namespace Mddso.Common.Events.Interfaces;

public interface IDiscoveryRequestFinishedHandler
{
    Task HandleDiscoveryRequestFinished(ScanMessage scanMessage,
        DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation,
        ProtocolType protocolType,
        CancellationToken cancellationToken = default);
}
