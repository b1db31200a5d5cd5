/*
 * Storage query reply with two nullable slots: a list of JSON objects and a single JSON object.
 */
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Mddso.Common.RpcResponses;

[Serializable]
public sealed class StorageDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<JsonObject>? ListContent { get; set; }
    public JsonObject? Content { get; set; }
}
