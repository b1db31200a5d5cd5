/*
 * Immutable collector configuration whose type, endpoint URL and protocol must be set at creation,
 * while Enabled defaults to false and ApiKey may remain null.
 */
using System;

namespace Mddso.Common.Telemetry
{
    /// <summary>
    /// Represents an MDSS telemetry collector configuration.
    /// </summary>
    public sealed record MdsscTelemetryCollector
    {
        public required TelemetryCollectorType Type { get; init; }
        public bool Enabled { get; init; }
        public required string EndpointUrl { get; init; }
        public required string Protocol { get; init; }
        public string? ApiKey { get; init; }
    }
}
