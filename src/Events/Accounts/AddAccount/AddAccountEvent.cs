/*
 * Event asking to add an account, carrying the required account details on the logged message
 * base.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Accounts.AddAccount;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class AddAccountEvent : EventBusInternalLogMessage
{
    public required AccountInformation AccountInformation { get; set; }
}
