/*
 * Returns the test-connection strategy registered for a protocol, the kind that StorageService
 * requests through ITestConnectionStrategyResolver; the keyed lookup is left to the base class.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Mddso.Common.Services.Interfaces.StrategyResolvers;

namespace Mddso.Common.Services.Classes.StrategyResolvers;

public class TestConnectionStrategyResolver(IServiceProvider serviceProvider) :
    ProtocolStrategyResolver(serviceProvider), ITestConnectionStrategyResolver
{
    public ITestConnectionStrategy ResolveTestConnectionStrategy(ProtocolType protocolType)
    {
        return GetProtocolKeyedService<ITestConnectionStrategy>(protocolType);
    }
}
