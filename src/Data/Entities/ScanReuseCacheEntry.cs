/*
 * Holds a content hash paired with a scan result id, its creation time and an optional tenant;
 * both strings default to empty instead of null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Data.Entities
{
    public class ScanReuseCacheEntry
    {
        public long Id { get; init; }
        public string ContentHash { get; init; } = string.Empty;
        public string CoreScanResultId { get; init; } = string.Empty;
        public DateTime CreatedAt { get; init; }
        public string? TenantId { get; init; }
    }
}
