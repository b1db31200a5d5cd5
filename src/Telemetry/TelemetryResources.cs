namespace Mddso.Common.Telemetry;

using OpenTelemetry.Resources;

/// <summary>
/// OpenTelemetry Resource for our tracing/metrics processes: service name and build version, plus the
/// SDK attributes (<c>telemetry.sdk.*</c>).
/// </summary>
internal static class TelemetryResources
{
    /// <summary>Builds the Resource for our services (version = BUILD_VERSION, fallback 0.0.0).</summary>
    /// <param name="serviceName">Service name for the Resource.</param>
    public static ResourceBuilder Build(string serviceName)
    {
        // Only a missing variable falls back to 0.0.0; an empty value is passed through as is.
        string version = Environment.GetEnvironmentVariable("BUILD_VERSION") ?? "0.0.0";

        // CreateDefault adds the SDK's default resource attributes before the service attributes.
        return ResourceBuilder.CreateDefault()
            .AddService(serviceName: serviceName, serviceVersion: version)
            .AddTelemetrySdk();
    }
}
