/*
 * Maps a ProtocolType to the IEnumerateWorkspaceStrategy that lists workspaces for that protocol.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

namespace Mddso.Common.Services.Interfaces.StrategyResolvers;

public interface IEnumerateWorkspaceStrategyResolver
{
    public IEnumerateWorkspaceStrategy ResolveEnumerateWorkspaceStrategy(ProtocolType protocolType);
}
