/*
 * Bus message pairing a scan composite with one file and its scan result, in the same shape as
 * ProcessPackageEvent.
 */
using static Mddso.Common.Data.Composites.ScanCompositeBase;
using Mddso.Common.Data.Entities.ExtendedEntities;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans;

public class ProcessScannedFileEvent : EventBusInternalMessage
{
    public required ScanComposite Scan { get; init; }
    public required FileWithScanResult File { get; init; }
}
