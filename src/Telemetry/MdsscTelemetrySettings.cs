/*
 * Top-level telemetry switch plus a collector list that defaults to an empty list, never null,
 * when omitted.
 */
using System.Collections.Generic;

namespace Mddso.Common.Telemetry
{
    /// <summary>
    /// Represents MDSSC telemetry settings.
    /// </summary>
    public sealed record MdsscTelemetrySettings
    {
        public bool Enabled { get; init; }
        public IReadOnlyList<MdsscTelemetryCollector> Collectors { get; init; } = [];
    }
}
