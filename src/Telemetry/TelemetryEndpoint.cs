namespace Mddso.Common.Telemetry;

/// <summary>
/// Minimal viability check for an OTLP collector base URL (absolute http/https).
/// </summary>
public static class TelemetryEndpoint
{
    public static bool IsValidCollectorUrl(string endpointUrl)
    {
        // Relative URLs and schemes other than http/https, such as ftp, fail; no reachability
        // check is made.
        return !string.IsNullOrWhiteSpace(endpointUrl) 
            && Uri.TryCreate(endpointUrl, UriKind.Absolute, out Uri? uri) 
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
}
