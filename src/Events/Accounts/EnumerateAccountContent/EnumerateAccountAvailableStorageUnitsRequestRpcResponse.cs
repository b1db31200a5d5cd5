/*
 * Reply listing available storage units as raw JSON elements, nullable.
 */
using jalridex.mdss.eventbus.common;
using System.Text.Json;

namespace Mddso.Common.Events.Accounts.EnumerateAccountContent;

[Serializable]
public sealed class EnumerateAccountAvailableStorageUnitsRequestRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ContentCollection { get; set; }
}
