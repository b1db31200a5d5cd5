// Stand-in for the maker's eventbus.common package: hands every bus service the one bus of the process.
namespace jalridex.mdss.eventbus.common;

public interface IEventBusFactory
{
    IEventBus GetEventBus();
}
