/*
 * RPC reply to an account database query, carrying either a list of raw JSON elements or a single
 * one, both nullable.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using System.Text.Json;

namespace Mddso.Common.Events.Accounts.AccountDbQuery;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class AccountDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ListContent { get; set; }
    public JsonElement? Content { get; set; }
}
