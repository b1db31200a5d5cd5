/*
 * Reply carrying a storage's listed content as one nullable JSON object.
 */
using System.Text.Json.Nodes;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.RpcResponses;

[Serializable]
public sealed class EnumerateStorageContentRpcResponse : RpcResponse
{
    public JsonObject? Content { get; init; }
}
