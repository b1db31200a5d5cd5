// Stand-in for the maker's eventbus.common package: a service that subscribes to the bus once the host has started.
namespace jalridex.mdss.eventbus.common;

public interface IEventBusHostedService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
