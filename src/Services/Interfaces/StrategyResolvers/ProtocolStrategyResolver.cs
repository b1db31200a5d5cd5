/*
 * Base for resolvers that fetch dependency-injection services registered under a ProtocolType key.
 * GetProtocolKeyedService returns the keyed service of the requested type. When none is
 * registered, it throws InvalidOperationException naming the type and protocol instead of
 * returning null.
 */
using Mddso.Common.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Services.Interfaces.StrategyResolvers;

public abstract class ProtocolStrategyResolver
{
    private IServiceProvider _serviceProvider;

    protected ProtocolStrategyResolver(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    protected T GetProtocolKeyedService<T>(ProtocolType protocolType)
    {
        var service = _serviceProvider.GetKeyedService<T>(protocolType);
        if (service is null)
        {
            throw new InvalidOperationException(
                $"Could not instantiate keyed service of type {typeof(T).Name} for protocol type {protocolType}");
        }
        return service;
    }
}
