/*
 * Maps a ProtocolType to the ITestConnectionStrategy that tests connections for that protocol.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

namespace Mddso.Common.Services.Interfaces.StrategyResolvers;
public interface ITestConnectionStrategyResolver
{
    public ITestConnectionStrategy ResolveTestConnectionStrategy(ProtocolType protocolType);
}
