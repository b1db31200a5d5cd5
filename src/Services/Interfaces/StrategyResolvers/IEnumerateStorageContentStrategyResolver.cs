/*
 * Maps a ProtocolType to the IEnumerateStorageContentStrategy that enumerates storage contents for
 * that protocol.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

namespace Mddso.Common.Services.Interfaces.StrategyResolvers;

public interface IEnumerateStorageContentStrategyResolver
{
    public IEnumerateStorageContentStrategy ResolveEnumerateStorageContentStrategy(ProtocolType protocolType);
}
