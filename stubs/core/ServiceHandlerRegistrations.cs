// Stand-in for the maker's core.infrastructure package: registers a request handler type under the generic handler interfaces it implements.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace jalridex.mdss.core.infrastructure;

public static class ServiceHandlerRegistrations
{
    public static IServiceCollection RegisterServiceHandlers(this IServiceCollection services, Type handlerType)
    {
        // TryAdd: a host that also scans the assembly with AddMediatR keeps one registration.
        foreach (var handlerInterface in handlerType.GetInterfaces().Where(i => i.IsGenericType))
        {
            services.TryAddTransient(handlerInterface, handlerType);
        }
        return services;
    }
}
