// Stand-in for the maker's optel package: the telemetry manager, handing on to the OpenTelemetry SDK's tracer and meter providers with an OTLP exporter per collector.
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;

namespace jalridex.optel;

public interface IJalridexTelemetryManager
{
    void DisableTelemetry();
    TracerProviderBuilder ReconfigureTracing(IEnumerable<OptelCollector> collectors, ResourceBuilder resourceBuilder);
    void EnableTracing(TracerProviderBuilder tracerProviderBuilder);
    MeterProviderBuilder ReconfigureMetrics(IEnumerable<OptelCollector> collectors, ResourceBuilder resourceBuilder);
    void EnableMetrics(MeterProviderBuilder meterProviderBuilder);
}

// No Reconfigure or Apply members here: the project's extension methods of those names do that work.
public sealed class JalridexTelemetryManager(IOptelActivitySource activitySource, IOptelMeter meter)
    : IJalridexTelemetryManager, IDisposable
{
    private static volatile bool _telemetryEnabled;

    private readonly Lock _gate = new();
    private TracerProvider? _tracerProvider;
    private MeterProvider? _meterProvider;

    /// <summary>On once a provider is enabled, off after DisableTelemetry; one switch for the process.</summary>
    internal static bool TelemetryEnabled => _telemetryEnabled;

    public void DisableTelemetry()
    {
        lock (_gate)
        {
            _telemetryEnabled = false;
            // Disposing flushes what the exporters still hold.
            _tracerProvider?.Dispose();
            _meterProvider?.Dispose();
            _tracerProvider = null;
            _meterProvider = null;
        }
    }

    public TracerProviderBuilder ReconfigureTracing(IEnumerable<OptelCollector> collectors, ResourceBuilder resourceBuilder)
    {
        var builder = Sdk.CreateTracerProviderBuilder()
            .SetResourceBuilder(resourceBuilder)
            .AddSource(activitySource.GetActivitySource().Name);
        foreach (var collector in collectors)
        {
            builder.AddOtlpExporter(options => Configure(options, collector.TraceEndpoint!, "v1/traces"));
        }

        return builder;
    }

    public void EnableTracing(TracerProviderBuilder tracerProviderBuilder) => Install(ref _tracerProvider, tracerProviderBuilder.Build());

    public MeterProviderBuilder ReconfigureMetrics(IEnumerable<OptelCollector> collectors, ResourceBuilder resourceBuilder)
    {
        var builder = Sdk.CreateMeterProviderBuilder()
            .SetResourceBuilder(resourceBuilder)
            .AddMeter(meter.GetMeter().Name);
        foreach (var collector in collectors)
        {
            builder.AddOtlpExporter(options => Configure(options, collector.MetricEndpoint!, "v1/metrics"));
        }

        return builder;
    }

    public void EnableMetrics(MeterProviderBuilder meterProviderBuilder) => Install(ref _meterProvider, meterProviderBuilder.Build());

    public void Dispose() => DisableTelemetry();

    private void Install<TProvider>(ref TProvider? slot, TProvider provider) where TProvider : class, IDisposable
    {
        lock (_gate)
        {
            slot?.Dispose();
            slot = provider;
            _telemetryEnabled = true;
        }
    }

    /// <summary>
    /// gRPC takes the collector's base URL; HTTP/protobuf takes the signal's full URL. The API key travels
    /// as an "api-key" header. Export intervals come from the SDK's environment variables.
    /// </summary>
    private static void Configure(OtlpExporterOptions options, OptelCollectorEndpoint endpoint, string signalPath)
    {
        options.Protocol = endpoint.Protocol == OptelCollectorEndpointProtocol.Grpc ? OtlpExportProtocol.Grpc : OtlpExportProtocol.HttpProtobuf;
        options.Endpoint = options.Protocol == OtlpExportProtocol.Grpc
            ? new Uri(endpoint.EndpointUrl)
            : new Uri(endpoint.EndpointUrl.TrimEnd('/') + "/" + signalPath);
        if (!string.IsNullOrEmpty(endpoint.EndpointApiKey))
        {
            options.Headers = $"api-key={endpoint.EndpointApiKey}";
        }
    }
}
