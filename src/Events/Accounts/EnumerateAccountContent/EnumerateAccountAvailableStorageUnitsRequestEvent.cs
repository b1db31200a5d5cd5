/*
 * Request to list the storage units available to the account with the given required id.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Accounts.EnumerateAccountContent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class EnumerateAccountAvailableStorageUnitsRequestEvent : EventBusInternalMessage
{
    public required string AccountId { get; set; }
}
