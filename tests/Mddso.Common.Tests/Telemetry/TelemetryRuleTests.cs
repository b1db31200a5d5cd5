/*
 * Checks the rules behind telemetry settings without a host or a database: how protocol names are
 * normalized and mapped to exporter protocols, which collector URLs are accepted, and how stored
 * settings become the exporter configuration. Collector from TelemetryHost builds each collector
 * entry, so a with-expression shows only the fields a case changes.
 */
using jalridex.optel;
using Mddso.Common.Telemetry;
using static Mddso.Common.Tests.Telemetry.TelemetryHost;

namespace Mddso.Common.Tests.Telemetry;

public sealed class TelemetryRuleTests
{
    [Fact]
    public void Protocol_names_are_trimmed_and_lower_cased_and_only_grpc_maps_to_the_grpc_exporter()
    {
        // TryNormalize trims and lower-cases before matching, so " HTTP/Protobuf " comes out as
        // "http/protobuf". The name http/json is accepted too, although ToOptel below maps it to
        // protobuf.
        Assert.True(TelemetryProtocol.TryNormalize(" HTTP/Protobuf ", out var normalized));
        Assert.Equal("http/protobuf", normalized);
        Assert.True(TelemetryProtocol.TryNormalize("GRPC", out normalized));
        Assert.Equal("grpc", normalized);
        Assert.True(TelemetryProtocol.TryNormalize("http/json", out _));
        Assert.False(TelemetryProtocol.TryNormalize("udp", out _));
        // A failed call sets the out value to the empty string rather than leaving it alone:
        // normalized held "grpc" just before this call.
        Assert.False(TelemetryProtocol.TryNormalize(null, out normalized));
        Assert.Equal("", normalized);

        // ToOptel also trims and ignores case. Any other name, null included, falls back to
        // HTTP/protobuf.
        Assert.Equal(OptelCollectorEndpointProtocol.Grpc, TelemetryProtocol.ToOptel(" Grpc"));
        Assert.Equal(OptelCollectorEndpointProtocol.HttpProtobuf, TelemetryProtocol.ToOptel("http/json"));
        Assert.Equal(OptelCollectorEndpointProtocol.HttpProtobuf, TelemetryProtocol.ToOptel(null));
    }

    /// <summary>
    /// Only absolute http or https URLs pass. A relative path, a host:port with no scheme,
    /// whitespace and ftp all fail.
    /// </summary>
    [Theory]
    [InlineData("http://127.0.0.1:4318", true)]
    [InlineData("https://collector.local/otlp", true)]
    [InlineData("ftp://collector.local", false)]
    [InlineData("/v1/traces", false)]
    [InlineData("collector.local:4317", false)]
    [InlineData(" ", false)]
    public void Collector_urls_must_be_absolute_http_or_https(string url, bool valid) =>
        Assert.Equal(valid, TelemetryEndpoint.IsValidCollectorUrl(url));

    [Fact]
    public void Settings_become_a_config_of_the_enabled_collectors_with_metrics_only_ones_left_out_of_tracing()
    {
        var settings = new MdsscTelemetrySettings
        {
            Enabled = true,
            Collectors =
            [
                Collector("http://127.0.0.1:4317", protocol: "grpc") with { ApiKey = "key" },
                Collector("http://127.0.0.1:4318", TelemetryCollectorType.Metrics),
                Collector("http://127.0.0.1:4319") with { Enabled = false },
            ],
        };

        // The disabled collector is dropped, so exactly two entries follow, in the order they were
        // given.
        var config = MdsscTelemetry.ToOptelConfig(settings);

        Assert.True(config.IsEnabled);
        Assert.Collection(config.OptelCollectors,
            traced =>
            {
                // The grpc collector's URL and API key sit on its trace endpoint, and its protocol
                // shows on its metric endpoint.
                Assert.Equal(new[] { "http://127.0.0.1:4317", "key" }, new[] { traced.TraceEndpoint?.EndpointUrl, traced.TraceEndpoint?.EndpointApiKey });
                Assert.Equal(OptelCollectorEndpointProtocol.Grpc, traced.MetricEndpoint?.Protocol);
            },
            metricsOnly =>
            {
                // A Metrics-type collector gets no trace endpoint, and its default protocol maps
                // to HTTP/protobuf.
                Assert.Null(metricsOnly.TraceEndpoint);
                Assert.Equal(OptelCollectorEndpointProtocol.HttpProtobuf, metricsOnly.MetricEndpoint?.Protocol);
            });
        // With the top-level switch off, no collectors are configured, even ones that are enabled
        // themselves.
        Assert.Empty(MdsscTelemetry.ToOptelConfig(settings with { Enabled = false }).OptelCollectors);
    }
}
