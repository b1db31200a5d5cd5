/*
 * Request to list a storage's content, with the query as a JSON object and optional search, paging
 * and prioritized repositories. Unlike the reference request, it builds no cache key.
 */
using Mddso.Common.EventBus;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Mddso.Common.Events;

[Serializable]
public sealed class EnumerateStorageContentEvent : EventBusInternalMessage
{
    public required string StorageId { get; init; }
    public required ProtocolType ProtocolType { get; init; }
    public required JsonObject Content { get; init; }
    public string? Search { get; init; }
    public Pagination? Pagination { get; init; }
    public List<PrioritizedRepositories>? PrioritizedRepositories { get; init; }
}
