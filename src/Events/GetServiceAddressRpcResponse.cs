/*
 * RPC reply whose service address defaults to an empty string rather than null.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public class GetServiceAddressRpcResponse : RpcResponse
   { 
    public string ServiceAddress  { get; init; } = string.Empty;
}
