/*
 * Immutable record of identifiers, result values, hashes and file metadata, compared by value
 * across every property.
 */
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

public sealed record ContainerLayerProjection
{
    /// <summary>
    /// Compilation fails unless initializers set all four required members; the others stay null.
    /// </summary>
    public required string Id { get; init; }
    public required string ScanResultId { get; init; }
    public required ResultI ResultI { get; init; }
    public required int ScanAllResultI { get; init; }
    public string? DisplayName { get; init; }
    public string? Sha256 { get; init; }
    public string? Sha1 { get; init; }
    public string? Md5 { get; init; }
    public string? OriginalFilePath { get; init; }
    public long? FileSize { get; init; }
    public string? StartTime { get; init; }
}
