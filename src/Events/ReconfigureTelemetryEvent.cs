/*
 * Event-bus message carrying a telemetry configuration.
 */
using jalridex.mdss.eventbus.common;
using jalridex.optel;

namespace Mddso.Common.Events;

public sealed class ReconfigureTelemetryEvent : EventBusInternalMessage
{
    public required TelemetryConfig TelemetryConfig { get; init; }
}
