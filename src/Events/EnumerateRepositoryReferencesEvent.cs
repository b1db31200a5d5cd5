/*
 * Request to list a repository's references with optional search and paging, which also builds its
 * own cache key.
 */
using Mddso.Common.EventBus;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Mddso.Common.Events;

[Serializable]
public sealed class EnumerateRepositoryReferencesEvent : EventBusInternalMessage, ICacheable
{
    public required string StorageId { get; init; }
    public required string RepositoryId { get; init; }
    public required ProtocolType ProtocolType { get; init; }
    public required VendorType VendorType { get; init; }
    public required JsonNode StorageCredentials { get; init; }
    public string? Search { get; init; }
    public Pagination? Pagination { get; init; }

    /// <summary>
    /// Credentials and vendor are left out of the key, null paging uses DefaultPagination, and
    /// search is upper-cased so "dev" and "DEV" share a key. For example, s1, r1, page 2, size 20
    /// and "dev" give "&lt;protocol&gt;:s1:EnumerateRepositoryReferencesEvent:r1:2-20:DEV", while a
    /// blank search leaves the key ending in a colon.
    /// </summary>
    public string GetCacheKey()
    {
        var pagination = Pagination ?? Pagination.DefaultPagination;
        var search = string.IsNullOrWhiteSpace(Search) ? null : Search.ToUpperInvariant();
        return $"{ProtocolType}:{StorageId}:{nameof(EnumerateRepositoryReferencesEvent)}:{RepositoryId}:{pagination.Page}-{pagination.PageSize}:{search}";
    }
}
