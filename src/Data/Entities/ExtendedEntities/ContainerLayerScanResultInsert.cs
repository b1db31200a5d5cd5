/*
 * Immutable projection of the identifiers and hashes used to insert one container layer scan
 * result; every property is required, so an object initializer must set all six.
 */
using System.Linq.Expressions;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// Projection for container layer scan result insert queries
/// </summary>
public sealed record ContainerLayerScanResultInsert {
    public required string ScanResultId { get; init; }
    public required string LayerId { get; init; }

    public required string InitialScanResultId { get; init; }

    public required string CoreEnginesHash { get; init; }
    
    public required string ObjectIdentityId { get; init; }
    public required string ObjectIdentityHash { get; init; }
}
