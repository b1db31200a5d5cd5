/*
 * RPC reply that carries a list of Cve records.
 */
using Mddso.Common.Models.Packages;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

[Serializable]
public class GetPackageCvesRpcResponse : RpcResponse
{
    public List<Cve> Cves { get; init; }
}
