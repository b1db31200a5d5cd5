/*
 * Maps a ProtocolType to the IEnumerateReferencesStrategy that lists repository references for
 * that protocol.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

namespace Mddso.Common.Services.Interfaces.StrategyResolvers;

public interface IEnumerateReferencesStrategyResolver
{
    public IEnumerateReferencesStrategy ResolveEnumerateReferencesStrategy(ProtocolType protocolType);
}
