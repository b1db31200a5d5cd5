/*
 * Returns the workspace-enumeration strategy registered for a protocol. The keyed lookup,
 * including what happens when none is registered, is left to the ProtocolStrategyResolver base
 * class.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Mddso.Common.Services.Interfaces.StrategyResolvers;

namespace Mddso.Common.Services.Classes.StrategyResolvers;

public class EnumerateWorkspaceStrategyResolver(IServiceProvider serviceProvider) :
    ProtocolStrategyResolver(serviceProvider), IEnumerateWorkspaceStrategyResolver
{
    public IEnumerateWorkspaceStrategy ResolveEnumerateWorkspaceStrategy(ProtocolType protocolType)
    {
        return GetProtocolKeyedService<IEnumerateWorkspaceStrategy>(protocolType);
    }
}
