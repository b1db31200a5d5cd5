/*
 * RPC reply reporting whether the tested Teams connection is valid.
 */
using jalridex.mdss.eventbus.common;
namespace Mddso.Common.Events.Teams;

public class TestTeamsConnectionRpcResponse : RpcResponse
{
    public bool IsValid { get; init; }
}
