/*
 * Event asking to delete the account with the given required id.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Accounts.DeleteAccount;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class DeleteAccountEvent : EventBusInternalLogMessage
{
    public required string AccountId { get; set; }
}
