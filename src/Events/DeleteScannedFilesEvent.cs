/*
 * Event-bus message carrying only the required id of a scan.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

public class DeleteScannedFilesEvent : EventBusInternalMessage
{
    public required string ScanId { get; init; }
}
