// Stand-in for the maker's eventbus.common package: how a queue is declared (only the message TTL argument is honoured in process).
namespace jalridex.mdss.eventbus.common;

public record QueueOptions(
    bool Durable,
    bool Exclusive,
    bool AutoDelete,
    bool Nowait = false,
    IDictionary<string, object>? Arguments = null,
    bool PerMessageQos = false);
