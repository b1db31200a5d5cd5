/*
 * Defines the per-snapshot workflow statistics record: counts of files tagged, kept, moved, copied
 * or deleted, split by verdict (allowed, blocked, sanitized), plus timestamps and tenant. Each
 * count group is a small class holding a total, and the moved shape also records destination
 * storage. The companion configuration stores each group as one jsonb column. Copy counts reuse
 * MovedStatistics, so they carry a destination too.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System.ComponentModel.DataAnnotations.Schema;

namespace Mddso.Common.Data.Entities;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class WorkflowStatistics : IAuditable
{
    public required string Id { get; init; }
    public required string ScanWorkflowSnapshotId { get; init; }
    public TaggingStatistics TaggingStatistics { get; init; }
    public KeepStatistics KeepAllowedStatistics { get; init; }
    public KeepStatistics KeepBlockedStatistics { get; init; }
    public KeepStatistics KeepSanitizedStatistics { get; init; }
    public MovedStatistics MovedAllowedStatistics { get; init; }
    public MovedStatistics MovedSanitizedStatistics { get; init; }
    public MovedStatistics MovedBlockedStatistics { get; init; }

    public MovedStatistics CopyAllowedStatistics { get; init; }
    public MovedStatistics CopyBlockedStatistics { get; init; }

    public DeleteStatistics DeleteAllowedStatistics { get; init; }
    public DeleteStatistics DeleteBlockedStatistics { get; init; }

    /// <summary>
    /// Starts as null; null means no calculation time has been recorded yet.
    /// </summary>
    public DateTime? LastCalculatedStatisticsTime { get; set; } = null;

    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }

    /// <summary>
    /// Navigation to the snapshot; the foreign key for this one-to-one link sits on the snapshot
    /// side, not on ScanWorkflowSnapshotId.
    /// </summary>
    public ScanWorkflowSnapshot ScanWorkflowSnapshot { get; init; }
}

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class MovedStatistics
{
    /// <summary>
    /// Number of files moved or copied to the destination described on the next property.
    /// </summary>
    public required long Total { get; init; }
    public required NewStorage DestinationStorageInformation { get; init; }
}

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class DeleteStatistics
{
    public required long Total { get; init; }
}

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]

public sealed class TaggingStatistics
{
    public required long Total { get; init; }
}

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]

public sealed class KeepStatistics
{
    public required long Total { get; init; }
}
