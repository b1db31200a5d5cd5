using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Routing of the stop-scan broadcast: one fanout exchange, one queue per subscribing connector kind.
/// </summary>
public static class ScanEvents
{
    private const string StopScanExchangeFanout = "stop_scan_exchange_fanout";

    public static EventBusOptions GetScanStoppedFanoutEventOptions(string queueName) =>
        DetailedScanEvents.GetFanoutEventBusOptions(queueName, StopScanExchangeFanout);
}
