/*
 * Message naming a completed scan by its id, paired with a reply type that adds nothing to
 * RpcResponse.
 */
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Events;

[Serializable, ExcludeFromCodeCoverage(Justification = "DTO class")]
public sealed class ScanCompletedFanoutEvent: EventBusInternalMessage
{
    public required string ScanId { get; set; }
}

public sealed class ScanCompletedFanoutResponse : RpcResponse;
