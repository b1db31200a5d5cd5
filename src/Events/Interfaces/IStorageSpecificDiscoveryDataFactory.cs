using Mddso.Common.Data.Projections;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;

namespace Mddso.Common.Events.Interfaces;

/// <summary>
/// Builds the protocol's own part of a scan's discovery data from the stored scan. The connector supplies it.
/// </summary>
public interface IStorageSpecificDiscoveryDataFactory
{
    StorageSpecificDiscoveryData CreateStorageSpecificDiscoveryData(ProtocolType protocolType,
        ScanCompositeProjectionSql scanComposite,
        DiscoveryInformation discoveryInformation);
}
