namespace Mddso.Common.Telemetry;

using OpswatOptelCollectorEndpointProtocol = jalridex.optel.OptelCollectorEndpointProtocol;
using DbCollectorEndpointProtocol = jalridex.mdss.database.common.OptelCollectorEndpointProtocol;

/// <summary>
/// mDSSc collector protocol names (<c>grpc</c>, <c>http/protobuf</c>, <c>http/json</c>) and mapping to the OPSWAT client enum.
/// <c>http/json</c> is accepted from the settings but the manager still builds OTLP HTTP-protobuf exporters.
/// </summary>
public static class TelemetryProtocol
{
    public const string Grpc = "grpc";
    public const string HttpProtobuf = "http/protobuf";
    public const string HttpJson = "http/json";

    /// <summary>Normalizes a protocol name to its lowercase canonical form.</summary>
    /// <param name="protocol">Raw protocol name (may be null/whitespace).</param>
    /// <param name="normalized">The trimmed, lowercased protocol name; empty when <paramref name="protocol"/> is null.</param>
    /// <returns>false when the protocol is not one of the three supported names.</returns>
    public static bool TryNormalize(string? protocol, out string normalized)
    {
        // Whitespace-only input becomes empty, which is not one of the supported names, so the
        // result is false.
        normalized = (protocol ?? string.Empty).Trim().ToLowerInvariant();
        return normalized is Grpc or HttpProtobuf or HttpJson;
    }

    /// <returns><c>grpc</c> → gRPC; anything else → HTTP/Protobuf (json is a documented limitation of the OPSWAT client).</returns>
    public static OpswatOptelCollectorEndpointProtocol ToOptel(string? protocol)
    {
        // Unknown or null names map to HTTP/Protobuf rather than failing, so a bad stored value
        // still gives an exporter.
        return IsGrpc(protocol) ? OpswatOptelCollectorEndpointProtocol.Grpc : OpswatOptelCollectorEndpointProtocol.HttpProtobuf;
    }

    /// <returns>Mirrors <see cref="ToOptel"/> for the database-layer collector enum.</returns>
    public static DbCollectorEndpointProtocol ToDbCommon(string? protocol)
    {
        return IsGrpc(protocol) ? DbCollectorEndpointProtocol.Grpc : DbCollectorEndpointProtocol.HttpProtobuf;
    }

    /// <summary>
    /// Uses the same trim and lowercase rule as TryNormalize, so " GRPC " counts as gRPC.
    /// </summary>
    private static bool IsGrpc(string? protocol) => (protocol ?? string.Empty).Trim().ToLowerInvariant() == Grpc;
}
