/*
 * Maps gateway-to-discovery event names to direct-exchange options on "gateway_discovery" through
 * a static table built at type load. Both entries use non-durable, non-auto-deleted queues.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

public static class GatewayToDiscoveryEvents
{
    public const string WebHookDiscoveryObject = "WebHookDiscoveryObject";
    public const string ObjectReadyForScanQueue = "object_ready_for_scan_queue";
    public const string OnDemandDiscoveryEvent = "OnDemandDiscovery";
    
    /// <summary>
    /// The on-demand entry reuses its queue name as its routing key, while the webhook entry uses
    /// distinct names.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { WebHookDiscoveryObject, GetDirectEventBusOptions("event_based_discovery_queue", "gateway_discovery", "event_based_discovery") },
        { OnDemandDiscoveryEvent, GetDirectEventBusOptions("on_demand_discovery_queue", "gateway_discovery", "on_demand_discovery_queue") },
    };

    /// <summary>
    /// ObjectReadyForScanQueue is not a key here; it and any other unlisted key throw
    /// KeyNotFoundException.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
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
