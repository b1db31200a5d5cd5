/*
 * Defines the cross-domain transfer exchange and looks up event-bus options by event name in a
 * static table built once at type load. The entry uses a direct exchange with a non-durable,
 * non-auto-deleted queue.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

public static class CrossDomainEvents
{
    public const string StartCrossDomainTransfer = "StartCrossDomainTransferEvent";
    public const string CrossDomainExchange = "cross_domain_events";
    public const string CrossDomainQueueSuffix = "_queue";

    /// <summary>
    /// There is one entry: start_cross_domain_transfer_queue on cross_domain_events with routing
    /// key start_cross_domain_transfer.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { StartCrossDomainTransfer, GetDirectEventBusOptions("start_cross_domain_transfer_queue", CrossDomainExchange, "start_cross_domain_transfer") },
    };

    /// <summary>
    /// Unknown keys throw KeyNotFoundException.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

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
