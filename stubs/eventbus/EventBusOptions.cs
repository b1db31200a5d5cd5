// Stand-in for the maker's eventbus.common package: where a message goes (exchange, routing key, queue) and how long an RPC waits.
namespace jalridex.mdss.eventbus.common;

public record EventBusOptions(
    string QueueName,
    string Exchange,
    string ExchangeType,
    string RoutingKey,
    QueueOptions QueueOptions,
    TimeSpan? RpcTimeout = null)
{
    // For long-running RPCs; well above the bus's default (6 minutes unless set from the environment).
    public static TimeSpan RpcLongTimeout { get; } = TimeSpan.FromMinutes(30);
}
