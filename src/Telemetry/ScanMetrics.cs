/*
 * Counts started scans on one counter, created from the injected meter at construction, and tags
 * each increment with the protocol and scan type.
 */
namespace Mddso.Common.Telemetry;

using System.Diagnostics.Metrics;
using jalridex.optel;

/// <summary>
/// Scan metrics owned by mDSSc; values are recorded only while telemetry is enabled.
/// </summary>
public sealed class ScanMetrics
{
    private readonly IOptelMeter _meter;
    private readonly Counter<long> _scansStarted;

    public ScanMetrics(IOptelMeter meter)
    {
        _meter = meter;
        _scansStarted = meter.GetMeter().CreateCounter<long>("mdssc.scans.started");
    }

    public void RecordScansStarted(int count, string protocol, string scanType)
    {
        // The check runs on every call rather than once, so each record follows the meter's
        // enabled state at that moment.
        if (!_meter.IsTelemetryEnabled())
        {
            return;
        }

        _scansStarted.Add(
            count,
            new KeyValuePair<string, object?>("protocol", protocol),
            new KeyValuePair<string, object?>("scan.type", scanType));
    }
}
