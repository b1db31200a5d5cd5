/*
 * Names for connection-test messaging: the event name, a queue prefix, the exchange name and a
 * queue suffix. It also has a builder for options bound to a direct exchange, with all four queue
 * flags false and the last queue option null.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Connections;

public static class ConnectionsEvents
{
    public const string TestConnectionEvent = "TestConnectionEvent";
    
    public const string TestConnectionsQueue = "test_connection_";
    public const string ConnectionsExchange = "connections_events";
    public const string ConnectionsQueueSuffix = "_queue";
    
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new EventBusOptions(
            queueName,
            exchange,
            "direct",
            routingKey,
            new QueueOptions(false, false, false, false, null));
    }
}
