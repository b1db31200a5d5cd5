// Stand-in for the maker's optel package: the telemetry settings broadcast on the bus (collectors with their endpoints).
namespace jalridex.optel;

public sealed class TelemetryConfig
{
    public bool IsEnabled { get; set; }
    public bool AutoInstrumentation { get; set; }
    public IEnumerable<OptelCollector> OptelCollectors { get; set; } = [];
}

public sealed class OptelCollector
{
    public OptelCollectorEndpoint? MetricEndpoint { get; set; }
    public OptelCollectorEndpoint? TraceEndpoint { get; set; }
}

public sealed class OptelCollectorEndpoint
{
    public string EndpointUrl { get; set; } = string.Empty;
    public string? EndpointApiKey { get; set; }
    public OptelCollectorEndpointProtocol Protocol { get; set; }
}

public enum OptelCollectorEndpointProtocol
{
    Grpc,
    HttpProtobuf
}
