/*
 * Reply returning credentials as a string alongside the RPC result.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.RpcResponses;

public sealed class ValidateCredentialsRpcResponse : RpcResponse
{
    public string Credentials { get; init; }
}
