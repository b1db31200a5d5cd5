/*
 * Holds the internal-services exchange name and routing-key prefixes, plus a builder for
 * direct-exchange options with a non-durable, non-auto-deleted queue. There is no lookup table, so
 * callers supply the queue, exchange and routing key themselves.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

public static class InternalServiceEvents
{
    public const string InternalServiceExchange = "internal_services";
    public const string DiscoverServiceAddressRoutingKeyPrefix = "discover_service_address_";
    public const string NotifyServiceRoutingKeyPrefix = "notify_service_";

    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new EventBusOptions
        (
            QueueName: queueName,
            Exchange: exchange,
            ExchangeType: ExchangeType.Direct,
            RoutingKey: routingKey,
            QueueOptions: new QueueOptions(Durable: false, Exclusive: false, AutoDelete: false, Nowait: false)
        );
    }
}
