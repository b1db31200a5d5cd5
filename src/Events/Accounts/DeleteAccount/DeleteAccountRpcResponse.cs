/*
 * Reply to a delete request, adding no fields to RpcResponse.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Accounts.DeleteAccount;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class DeleteAccountRpcResponse : RpcResponse
{
}
