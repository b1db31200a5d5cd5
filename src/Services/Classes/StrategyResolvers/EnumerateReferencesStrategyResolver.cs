/*
 * Returns the reference-enumeration strategy registered for a protocol. The keyed lookup,
 * including what happens when none is registered, is left to the ProtocolStrategyResolver base
 * class.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Mddso.Common.Services.Interfaces.StrategyResolvers;

namespace Mddso.Common.Services.Classes.StrategyResolvers;

public class EnumerateReferencesStrategyResolver(IServiceProvider serviceProvider) :
    ProtocolStrategyResolver(serviceProvider), IEnumerateReferencesStrategyResolver
{
    public IEnumerateReferencesStrategy ResolveEnumerateReferencesStrategy(ProtocolType protocolType)
    {
        return GetProtocolKeyedService<IEnumerateReferencesStrategy>(protocolType);
    }
}
