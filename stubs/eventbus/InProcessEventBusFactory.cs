// Stand-in for the maker's eventbus.common package: the factory behind IEventBusFactory, holding the one in-process bus.
using Microsoft.Extensions.Logging;

namespace jalridex.mdss.eventbus.common;

// Registered as a singleton, so all services of a container share one bus; disposing it stops the consumers.
public sealed class InProcessEventBusFactory : IEventBusFactory, IDisposable
{
    private readonly InProcessEventBus _eventBus;

    public InProcessEventBusFactory(ILoggerFactory? loggerFactory = null)
    {
        _eventBus = new InProcessEventBus(loggerFactory?.CreateLogger<InProcessEventBus>());
    }

    public IEventBus GetEventBus() => _eventBus;

    public void Dispose() => _eventBus.Dispose();
}
