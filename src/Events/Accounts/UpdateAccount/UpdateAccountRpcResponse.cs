/*
 * Reply to an account update, returning a nullable account id.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Accounts.UpdateAccount;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class UpdateAccountRpcResponse : RpcResponse
{
    public string? AccountId { get; set; }
}
