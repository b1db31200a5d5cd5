/*
 * Request that pairs a required scan filter with a required GetScanQueryToCall value.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans.GetScan;

public sealed class GetScanEvent : EventBusInternalMessage
{
    public required GetScanEventFilter Filter { get; init; }
    public required GetScanQueryToCall QueryToCall { get; init; }
}
