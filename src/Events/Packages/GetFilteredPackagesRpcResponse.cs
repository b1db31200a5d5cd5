/*
 * RPC reply carrying a list of packages; Packages is init-only.
 */
using Mddso.Common.Data.Entities;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

[Serializable]
public class GetFilteredPackagesRpcResponse : RpcResponse
{
    public List<Package> Packages { get; init; }
}
