namespace Mddso.Common.Telemetry;

using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events;

/// <summary>
/// Default <see cref="ITelemetryReconfigurePublisher"/>. Loads the telemetry settings, converts them to a generic
/// <see cref="jalridex.optel.TelemetryConfig"/> via <see cref="MdsscTelemetry.ToOptelConfig"/>, and publishes.
/// </summary>
public sealed class TelemetryReconfigurePublisher : ITelemetryReconfigurePublisher
{
    private readonly ITelemetrySettingsRepository _telemetrySettingsRepository;
    private readonly ITelemetryEventBusService _telemetryEventBus;
    private readonly IEventBusTenantProvider _tenantProvider;

    public TelemetryReconfigurePublisher(
        ITelemetrySettingsRepository telemetrySettingsRepository,
        ITelemetryEventBusService telemetryEventBus,
        IEventBusTenantProvider tenantProvider)
    {
        _telemetrySettingsRepository = telemetrySettingsRepository;
        _telemetryEventBus = telemetryEventBus;
        _tenantProvider = tenantProvider;
    }

    /// <summary>
    /// Publishes the current telemetry settings as a reconfigure message for the current tenant.
    /// </summary>
    /// <param name="cancellationToken">Aborts the settings query or fanout publish.</param>
    public async Task PublishCurrent(CancellationToken cancellationToken = default)
    {
        // Reads fresh settings on every call, so the published config reflects the stored state at
        // publish time.
        MdsscTelemetrySettings settings = await _telemetrySettingsRepository.GetSettings(cancellationToken);

        await _telemetryEventBus.PublishReconfigureTelemetryEvent(
            new ReconfigureTelemetryEvent
            {
                TenantId = _tenantProvider.TenantId,
                TelemetryConfig = MdsscTelemetry.ToOptelConfig(settings),
            },
            cancellationToken);
    }
}
