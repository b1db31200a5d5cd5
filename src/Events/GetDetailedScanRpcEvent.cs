/*
 * Request for the detailed scan result of one file and data id, where Size and First may be
 * omitted.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public class GetDetailedScanRpcEvent : EventBusInternalMessage
{ 
    public required string FileId { get; init; }
    public required string DataId { get; init; }
    public int? Size { get; init; }
    public int? First { get; init; }
}
