/*
 * RPC reply to adding an account, carrying the account as a nullable AccountDto.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Accounts.AddAccount;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AddAccountRpcResponse : RpcResponse
{
    public AccountDto? Account { get; set; }
}
