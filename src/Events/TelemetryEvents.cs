/*
 * Builds fanout options for telemetry reconfiguration: publishers send to one exchange, and each
 * subscriber instance binds its own exclusive, auto-deleted queue. This way every running instance
 * receives every event.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

public static class TelemetryEvents
{
    /// <summary>
    /// Created once per type load, so parallel or restarted instances get different queue names.
    /// </summary>
    private static readonly Guid InstanceId = Guid.NewGuid();
    public const string ReconfigureTelemetryExchange = "reconfigure_telemetry_exchange";

    public static EventBusOptions GetReconfigureTelemetryPublisherOptions()
    {
        return new EventBusOptions
        (
            QueueName: string.Empty,
            Exchange: ReconfigureTelemetryExchange,
            ExchangeType: ExchangeType.Fanout,
            RoutingKey: string.Empty,
            QueueOptions: new QueueOptions(Durable: false, Exclusive: false, AutoDelete: true, Nowait: false)
        );
    }

    public static EventBusOptions GetReconfigureTelemetrySubscriberOptions(string serviceName)
    {
        return new EventBusOptions
        (
            QueueName: $"reconfigure_telemetry_{serviceName}_{InstanceId:N}_{default(MessagePriority)}",
            Exchange: ReconfigureTelemetryExchange,
            ExchangeType: ExchangeType.Fanout,
            RoutingKey: string.Empty,
            QueueOptions: new QueueOptions(Durable: false, Exclusive: true, AutoDelete: true, Nowait: false)
        );
    }
}
