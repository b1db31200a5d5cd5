/*
 * Request to delete a scan's files, identified only by the scan composite.
 */
using Mddso.Common.Data.Composites;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public class RequestDeleteFilesRemediationEvent : EventBusInternalMessage
{
    public required ScanCompositeBase.ScanComposite Scan { get; init; }
}
