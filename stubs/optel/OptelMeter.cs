// Stand-in for the maker's optel package: the service's own Meter, and whether the telemetry manager has telemetry on.
using System.Diagnostics.Metrics;

namespace jalridex.optel;

public interface IOptelMeter
{
    Meter GetMeter();
    bool IsTelemetryEnabled();
}

public sealed class OptelMeter(string name) : IOptelMeter, IDisposable
{
    private readonly Meter _meter = new(name);

    public Meter GetMeter() => _meter;

    // The meter is built with no reference to the manager, so the two share the process-wide switch.
    public bool IsTelemetryEnabled() => JalridexTelemetryManager.TelemetryEnabled;

    public void Dispose() => _meter.Dispose();
}
