/*
 * Creates an IDiscovery from a scan type message and discovery information.
 */
using Mddso.Common.Events.Discovery;

namespace Mddso.Common.Events.Interfaces;

public interface IDiscoveryFactory
{
    IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType, DiscoveryInformation discoveryInformation);
}
