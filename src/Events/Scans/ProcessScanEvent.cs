/*
 * Bus message that carries one scan composite, named by its full nested type.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans;

public class ProcessScanEvent : EventBusInternalMessage
{
    public required Common.Data.Composites.ScanCompositeBase.ScanComposite Scan { get; init; }
}
