// Stand-in for the maker's eventbus.common package: registers the in-process bus and its hosted part.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace jalridex.mdss.eventbus.common;

public static class EventBusServiceCollectionExtensions
{
    public static IServiceCollection AddInProcessEventBus(this IServiceCollection services)
    {
        services.TryAddSingleton<IEventBusFactory, InProcessEventBusFactory>();
        services.AddHostedService<EventBusHostedServiceStarter>();
        return services;
    }
}
