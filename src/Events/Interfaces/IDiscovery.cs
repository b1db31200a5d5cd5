/*
 * Declares one asynchronous entry point that runs a discovery from discovery data and a scan
 * composite. It returns information on how the request finished.
 */
using jalridex.mdcs.common;
using Mddso.Common.Data.Projections;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;

namespace Mddso.Common.Events.Interfaces;

public interface IDiscovery
{
    Task<DiscoveryRequestFinishedInformation> StartDiscovery(DiscoveryData discoveryData,
        ScanCompositeProjectionSql scanComposite,
        CancellationToken cancellationToken = default);
}
