/*
 * Publishes ReconfigureTelemetryEvent messages and lets a named service subscribe a callback that
 * receives each event together with a cancellation token.
 */
using Mddso.Common.Events;

namespace Mddso.Common.Telemetry;

public interface ITelemetryEventBusService
{
    Task PublishReconfigureTelemetryEvent(ReconfigureTelemetryEvent message, CancellationToken cancellationToken = default);

    Task SubscribeToReconfigureTelemetryEvent(string serviceName, Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
}
