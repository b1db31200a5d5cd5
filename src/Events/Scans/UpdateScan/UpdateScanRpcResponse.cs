/*
 * Empty RPC reply; only RpcResponse's own members are returned.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans.UpdateScan
{
    public sealed class UpdateScanRpcResponse : RpcResponse
    {
    }
}
