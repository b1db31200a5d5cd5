/*
 * RPC reply holding one package; null! only silences nullability warnings.
 */
using Mddso.Common.Data.Entities;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

[Serializable]
public class GetPackageByIdRpcResponse : RpcResponse
{
    public Package Package { get; init; } = null!;
}
