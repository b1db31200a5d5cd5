/*
 * Request and reply for querying users by query type, with optional start index, count and search
 * term. The reply returns the matching user entries and an optional total count.
 */
using Mddso.Common.Data.Composites;
using Mddso.Common.Models.Users;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Events.Users;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class GetUsersEvent : EventBusInternalMessage
{
    public required UsersQueryType Type { get; init; }
    public int? StartIndex { get; init; }
    public int? Count { get; init; }
    public string? SearchTerm { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class GetUsersRpcResponse : RpcResponse
{
    public IEnumerable<UserComposite>? UserEntries { get; init; }
    public long? TotalCount { get; init; }
}
