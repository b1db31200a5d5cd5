/*
 * Thin adapter over the base class's event bus. Publishing sends a reconfigure message with fixed
 * publisher options. Subscribing registers a callback under subscriber options built from the
 * given service name.
 */
namespace Mddso.Common.Telemetry;

using jalridex.mdss.eventbus.common;
using Mddso.Common.Events;

/// <summary>
/// Concrete <see cref="ITelemetryEventBusService"/>. Publishes and subscribes to reconfigure-telemetry events
/// using the options from <see cref="TelemetryEvents"/>.
/// </summary>
public sealed class TelemetryEventBusService : EventBusServiceBase, ITelemetryEventBusService
{
    public TelemetryEventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory) { }

    public Task PublishReconfigureTelemetryEvent(ReconfigureTelemetryEvent message, CancellationToken cancellationToken = default)
    {
        return EventBus.Publish(message, TelemetryEvents.GetReconfigureTelemetryPublisherOptions(), cancellationToken);
    }

    public Task SubscribeToReconfigureTelemetryEvent(string serviceName, Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        // Only the subscriber options depend on serviceName; the publisher options take no
        // argument. The bootstrapper passes MdsscTelemetry.ServiceName() here.
        return EventBus.Subscribe(TelemetryEvents.GetReconfigureTelemetrySubscriberOptions(serviceName), callbackFunction, cancellationToken);
    }
}
