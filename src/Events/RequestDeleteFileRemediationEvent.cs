/*
 * Request to delete one file of a scan, carrying the scan composite and that file with its scan
 * result.
 */
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities.ExtendedEntities;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public class RequestDeleteFileRemediationEvent : EventBusInternalMessage
{
    public required ScanCompositeBase.ScanComposite Scan { get; init; }
    public required FileWithScanResult File { get; init; }
}
