namespace Mddso.Common.Telemetry;

using Mddso.Common.Data.Repositories;
using Mddso.Common.Events;
using jalridex.optel;
using Serilog;

/// <summary>
/// Host-side telemetry bootstrap and event-bus subscriber. At startup it seeds the default OPSWAT collector,
/// loads the settings, applies them to the manager and subscribes for settings updates. A failure logs and
/// continues — telemetry stays disabled and the host still runs.
/// </summary>
public sealed class TelemetryBootstrapper : ITelemetryBootstrapper
{
    private readonly IJalridexTelemetryManager _manager;
    private readonly ITelemetrySettingsRepository _telemetrySettingsRepository;
    private readonly ITelemetryEventBusService _eventBusService;

    public TelemetryBootstrapper(IJalridexTelemetryManager manager, ITelemetrySettingsRepository telemetrySettingsRepository, ITelemetryEventBusService eventBusService)
    {
        _manager = manager;
        _telemetrySettingsRepository = telemetrySettingsRepository;
        _eventBusService = eventBusService;
    }

    /// <summary>Applies the initial telemetry state and subscribes to reconfigure events.</summary>
    /// <param name="cancellationToken">Aborts the startup work.</param>
    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Seeds before reading the settings, so the default collector appears in the first
            // applied config.
            await SeedDefaultOpswatCollector(cancellationToken);

            MdsscTelemetrySettings settings = await _telemetrySettingsRepository.GetSettings(cancellationToken);
            _manager.Reconfigure(MdsscTelemetry.ToOptelConfig(settings));

            // Subscribes only after the initial apply. An event sent before this point is not
            // received here.
            await _eventBusService.SubscribeToReconfigureTelemetryEvent(
                MdsscTelemetry.ServiceName(),
                OnReconfigure,
                cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Telemetry bootstrap failed; telemetry left disabled.");
        }
    }

    /// <summary>Seeds the OPSWAT collector when the environment provides a valid endpoint.</summary>
    /// <param name="cancellationToken">Aborts the seed query/update.</param>
    private async Task SeedDefaultOpswatCollector(CancellationToken cancellationToken)
    {
        string? endpoint = Environment.GetEnvironmentVariable("OPTEL_OPSWAT_COLLECTOR_ENDPOINT");
        
        if (string.IsNullOrWhiteSpace(endpoint))
        {
            return;
        }

        // The trimmed value is both validated and stored, so surrounding whitespace never reaches
        // the repository.
        string trimmedEndpoint = endpoint.Trim();

        if (!TelemetryEndpoint.IsValidCollectorUrl(trimmedEndpoint))
        {
            Log.Warning(
                "Skipping default OPSWAT telemetry collector seed: {EnvVar}='{Endpoint}' is not a valid absolute http(s) URL.",
                "OPTEL_OPSWAT_COLLECTOR_ENDPOINT",
                trimmedEndpoint);
            return;
        }

        await _telemetrySettingsRepository.EnsureDefaultOpswatCollector(
            trimmedEndpoint,
            ResolveOpswatProtocol(),
            cancellationToken);
    }

    private static string ResolveOpswatProtocol()
    {
        string? raw = Environment.GetEnvironmentVariable("OPTEL_OPSWAT_COLLECTOR_PROTOCOL");
        // An unset or unrecognised protocol silently falls back to gRPC.
        return TelemetryProtocol.TryNormalize(raw, out string normalized) ? normalized : TelemetryProtocol.Grpc;
    }

    private Task OnReconfigure(ReconfigureTelemetryEvent message, CancellationToken cancellationToken)
    {
        // Errors are logged and swallowed so one bad event does not break the subscription
        // callback.
        try
        {
            _manager.Reconfigure(message.TelemetryConfig);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Telemetry reconfigure from fanout event failed.");
        }

        return Task.CompletedTask;
    }
}
