/*
 * RPC reply carrying a detailed scan result, which may be null.
 */
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public class GetDetailedScanRpcResponse : RpcResponse
{ 
    public CoreScanResultRest? CoreScanResultRest { get; init; }
}
