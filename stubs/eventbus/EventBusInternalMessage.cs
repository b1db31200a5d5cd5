// Stand-in for the maker's eventbus.common package: the base of every message sent over the bus.
using jalridex.mdcs.common;

namespace jalridex.mdss.eventbus.common;

public class EventBusInternalMessage
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string TenantId { get; set; } = string.Empty;
    public MessagePriority MessagePriority { get; set; }
}
