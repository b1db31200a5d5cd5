/*
 * Returns the storage-content enumeration strategy registered for a protocol. The keyed lookup,
 * including what happens when none is registered, is left to the ProtocolStrategyResolver base
 * class.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Mddso.Common.Services.Interfaces.StrategyResolvers;

namespace Mddso.Common.Services.Classes.StrategyResolvers;

public class EnumerateStorageContentStrategyResolver(IServiceProvider serviceProvider) :
    ProtocolStrategyResolver(serviceProvider), IEnumerateStorageContentStrategyResolver
{
    public IEnumerateStorageContentStrategy ResolveEnumerateStorageContentStrategy(ProtocolType protocolType)
    {
        return GetProtocolKeyedService<IEnumerateStorageContentStrategy>(protocolType);
    }
}
