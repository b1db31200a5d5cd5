/*
 * Reply carrying a page of prioritized repositories and its pagination details; both may be null.
 */
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models.Pagination;

namespace Mddso.Common.RpcResponses;

[Serializable]
public class PaginationRpcResponse : RpcResponse
{
    public List<PrioritizedRepositories>? PrioritizedRepositories { get; init; }
    public Pagination? Pagination { get; init; }
}
