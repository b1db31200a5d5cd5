/*
 * Contract for picking the discovery selector that matches a storage protocol.
 */
using Mddso.Common.Models;

namespace Mddso.Common.Services.Interfaces;

public interface IFileDiscoverySelectorFactory
{
    IFileDiscoverySelector GetSelector(ProtocolType protocolType);
}
