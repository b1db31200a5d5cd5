/*
 * Reads the telemetry settings and changes them through an enabled flag, a second flag with its
 * own setter, a default collector given by endpoint URL and protocol, and collector add, update
 * and remove calls. Every method requires a cancellation token.
 */
using Mddso.Common.Telemetry;

namespace Mddso.Common.Data.Repositories;

public interface ITelemetrySettingsRepository
{
    Task<MdsscTelemetrySettings> GetSettings(CancellationToken cancellationToken);
    Task SetEnabled(bool enabled, CancellationToken cancellationToken);
    Task<bool> SetOpswatEnabled(bool enabled, CancellationToken cancellationToken);
    Task<bool> EnsureDefaultOpswatCollector(string endpointUrl, string protocol, CancellationToken cancellationToken);
    Task<bool> AddCollector(MdsscTelemetryCollector collector, CancellationToken cancellationToken);
    Task<bool> UpdateCollector(MdsscTelemetryCollector collector, CancellationToken cancellationToken);
    /// <summary>
    /// Removal identifies a collector by endpoint URL alone.
    /// </summary>
    Task<bool> RemoveCollector(string endpointUrl, CancellationToken cancellationToken);
}
