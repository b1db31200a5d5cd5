/*
 * Bus message carrying a required UpdateScanDto.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans.UpdateScan;

[Serializable]
public sealed class UpdateScanEvent : EventBusInternalMessage
{
    public required UpdateScanDto Scan { get; set; }
}
