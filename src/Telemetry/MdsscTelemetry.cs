namespace Mddso.Common.Telemetry;

using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry.Instrumentation.AspNetCore;
using OpenTelemetry.Instrumentation.Http;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using jalridex.optel;
using Serilog;

/// <summary>
/// Wires telemetry for the mDSSc host process (service name, telemetry services, conversion of stored
/// settings to a generic <see cref="TelemetryConfig"/>, and reconfiguration of the telemetry manager).
/// </summary>
public static class MdsscTelemetry
{
    // Serializes reconfiguration so the latest update wins consistently.
    private static readonly Lock ReconfigureGate = new();

    /// <summary>
    /// Registers the activity source, meter, telemetry manager, <see cref="ScanMetrics"/>,
    /// <see cref="ITelemetryEventBusService"/>, <see cref="ITelemetryBootstrapper"/>, and
    /// <see cref="ITelemetryReconfigurePublisher"/>. The source/meter name comes from <see cref="ServiceName"/>.
    /// </summary>
    public static IServiceCollection AddMdsscTelemetry(this IServiceCollection services)
    {
        // Source and meter share one name, so OPTEL_* overrides rename both.
        services.AddSingleton<IOptelActivitySource>(_ => new OptelActivitySource(ServiceName()));
        services.AddSingleton<IOptelMeter>(_ => new OptelMeter(ServiceName()));
        services.AddSingleton<IJalridexTelemetryManager, JalridexTelemetryManager>();
        services.AddSingleton<ScanMetrics>();
        services.AddSingleton<ITelemetryEventBusService, TelemetryEventBusService>();
        services.AddSingleton<ITelemetryBootstrapper, TelemetryBootstrapper>();
        services.AddSingleton<ITelemetryReconfigurePublisher, TelemetryReconfigurePublisher>();
        return services;
    }

    /// <summary>
    /// Converts an <see cref="MdsscTelemetrySettings"/> to a generic <see cref="TelemetryConfig"/> for the telemetry manager.
    /// Every active collector gets a metric endpoint; metrics-only collectors get no trace endpoint.
    /// </summary>
    public static TelemetryConfig ToOptelConfig(MdsscTelemetrySettings settings)
    {
        TelemetryConfig config = new()
        {
            IsEnabled = settings.Enabled,
            AutoInstrumentation = true,
        };

        // A disabled settings object yields an empty list, never null.
        config.OptelCollectors = ActiveCollectors(settings)
            .Select(ToOptelCollector)
            .ToList();

        return config;
    }

    /// <summary>
    /// Same state as <see cref="ToOptelConfig(MdsscTelemetrySettings)"/> mapped to the database layer's telemetry config type.
    /// </summary>
    public static jalridex.mdss.database.common.TelemetryConfig ToDbTelemetryConfig(MdsscTelemetrySettings settings)
    {
        return new jalridex.mdss.database.common.TelemetryConfig
        {
            IsEnabled = settings.Enabled,
            AutoInstrumentation = true,
            OptelCollectors = ActiveCollectors(settings).Select(ToDbOptelCollector).ToArray(),
        };
    }

    /// <summary>Collectors that participate in the manager's active config — none when telemetry is globally disabled.</summary>
    private static IEnumerable<MdsscTelemetryCollector> ActiveCollectors(MdsscTelemetrySettings settings)
    {
        if (!settings.Enabled)
        {
            // A global disable overrides every per-collector Enabled flag.
            return [];
        }

        return settings.Collectors.Where(collector => collector.Enabled);
    }

    /// <summary>
    /// Reconfigures the manager under a lock: disables telemetry, then re-applies <c>config</c> when it is enabled.
    /// </summary>
    public static void Reconfigure(this IJalridexTelemetryManager manager, TelemetryConfig config)
    {
        lock (ReconfigureGate)
        {
            // Always disables first, so a reconfigure never adds providers on top of old ones; a
            // disabled config leaves everything off.
            manager.DisableTelemetry();
            if (config.IsEnabled)
            {
                // Apply runs inside the gate, so providers from two concurrent updates never
                // interleave.
                manager.Apply(config.OptelCollectors);
            }
        }
    }

    /// <summary>
    /// (Re)builds and installs trace + metrics providers from the given collector endpoints. Tracing uses a
    /// <see cref="ServerNamedQueueSampler"/> wrapped around a <see cref="ParentBasedSampler"/>; tracing and
    /// metrics each use only the collectors that have the matching endpoint.
    /// </summary>
    public static void Apply(this IJalridexTelemetryManager manager, IEnumerable<OptelCollector> collectors)
    {
        ResourceBuilder resource = TelemetryResources.Build(ServiceName());
        List<OptelCollector> collectorList = collectors.ToList();

        // Metrics-only collectors have a null TraceEndpoint and are left out of tracing here.
        TracerProviderBuilder tracerProviderBuilder = manager.ReconfigureTracing(collectorList.Where(collector => collector.TraceEndpoint is not null), resource)
            .AddSource("Mddso.Proxy.*")
            .AddSource("RabbitMQ.Client.*")
            .AddSource("Npgsql")
            .AddAspNetCoreInstrumentation()
            .AddHttpClientInstrumentation()
            .SetSampler(new ServerNamedQueueSampler(new ParentBasedSampler(new AlwaysOnSampler())));
        manager.EnableTracing(tracerProviderBuilder);

        // Every collector built by ToOptelCollector has a MetricEndpoint, so this filter only
        // matters for configs from other sources.
        MeterProviderBuilder meterProviderBuilder = manager.ReconfigureMetrics(collectorList.Where(collector => collector.MetricEndpoint is not null), resource)
            .AddAspNetCoreInstrumentation()
            .AddHttpClientInstrumentation()
            .AddRuntimeInstrumentation();
        manager.EnableMetrics(meterProviderBuilder);
    }

    /// <summary>
    /// Service name: <c>OPTEL_ACTIVITY_SOURCENAME</c>, else <c>OPTEL_METER_NAME</c>, else the entry
    /// assembly name, else <c>mdssc</c>.
    /// </summary>
    public static string ServiceName()
    {
        string? serviceName = Environment.GetEnvironmentVariable("OPTEL_ACTIVITY_SOURCENAME");
        
        if (string.IsNullOrWhiteSpace(serviceName))
        {
            serviceName = Environment.GetEnvironmentVariable("OPTEL_METER_NAME");
        }

        if (string.IsNullOrWhiteSpace(serviceName))
        {
            // Can be null when there is no entry assembly.
            serviceName = Assembly.GetEntryAssembly()?.GetName().Name;
        }

        // Whitespace-only values are treated like missing ones at every step.
        return string.IsNullOrWhiteSpace(serviceName) ? "mdssc" : serviceName;
    }

    private static OptelCollector ToOptelCollector(MdsscTelemetryCollector collector)
    {
        OptelCollectorEndpoint endpoint = new()
        {
            EndpointUrl = collector.EndpointUrl,
            EndpointApiKey = collector.ApiKey,
            Protocol = TelemetryProtocol.ToOptel(collector.Protocol),
        };

        return new OptelCollector
        {
            MetricEndpoint = endpoint,
            TraceEndpoint = collector.Type == TelemetryCollectorType.Metrics ? null : endpoint,
        };
    }

    private static jalridex.mdss.database.common.OptelCollector ToDbOptelCollector(MdsscTelemetryCollector collector)
    {
        jalridex.mdss.database.common.OptelCollectorEndpoint endpoint = new()
        {
            EndpointUrl = collector.EndpointUrl,
            EndpointApiKey = collector.ApiKey,
            Protocol = TelemetryProtocol.ToDbCommon(collector.Protocol),
        };

        return new jalridex.mdss.database.common.OptelCollector
        {
            MetricEndpoint = endpoint,
            TraceEndpoint = collector.Type == TelemetryCollectorType.Metrics ? null : endpoint,
        };
    }
}
