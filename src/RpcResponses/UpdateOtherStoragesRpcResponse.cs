/*
 * Reply whose flags are fixed by the class: ShouldNotPerformUpdate reads true, and the other
 * three, never set here, read false.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.RpcResponses;

[Serializable]
public sealed class UpdateOtherStoragesRpcResponse : RpcResponse
{
    public bool ShouldNotPerformUpdate { get; } = true;
    public bool ShouldCheckBeforeUpdateBlocked { get; }
    public bool ShouldCheckBeforeUpdateAllowed { get; }
    public bool ShouldCheckBeforeUpdateSanitized { get; }
}
