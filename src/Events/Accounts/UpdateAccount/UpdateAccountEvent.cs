/*
 * Event asking to update an account: the required id plus partial details in which null fields are
 * left out.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Accounts.UpdateAccount;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class UpdateAccountEvent : EventBusInternalLogMessage
{
    public required string AccountId { get; set; }
    public required UpdateAccountInformation AccountInformation { get; set; }
}
