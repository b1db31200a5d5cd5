// Stand-in for the maker's eventbus.common package: the base of the services that publish and subscribe on the bus.
namespace jalridex.mdss.eventbus.common;

public abstract class EventBusServiceBase
{
    protected EventBusServiceBase(IEventBusFactory eventBusFactory)
    {
        EventBus = eventBusFactory.GetEventBus();
    }

    protected IEventBus EventBus { get; }
}
