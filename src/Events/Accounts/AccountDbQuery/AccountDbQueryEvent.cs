/*
 * Event asking for an account database query: a required DbQueryType, optional raw JSON content,
 * and an optional account id and credentials.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using System.Text.Json;

namespace Mddso.Common.Events.Accounts.AccountDbQuery
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    public class AccountDbQueryEvent : EventBusInternalMessage
    {
        public required DbQueryType DbQueryType { get; set; }
        public JsonElement? Content { get; set; }
        public string? AccountId { get; set; }
        public string? Credentials { get; set; }
    }
}
