// Stand-in for the maker's core.infrastructure package: the DTOs that entities keep as jsonb snapshots and that scans are read from.
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class WorkflowDto;

public sealed class WorkflowStatisticsDto;

public sealed class NewStorage
{
    public string AccountId { get; set; } = string.Empty;
    // Where the storage is; a connector's connection test reaches it.
    public string Source { get; set; } = string.Empty;
}

public sealed class ScanPoolDto;

public sealed class ScanInstanceDto;

public sealed class ScanDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DiscoveryState DiscoveryState { get; set; }
    public ScanningState ScanningState { get; set; }
    public ScanType ScanType { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime StopTime { get; set; }
    public string? ExecutionId { get; set; }
    public IEnumerable<string>? Errors { get; set; }
    public MessagePriority Priority { get; set; }
    public string? StorageId { get; set; }
    public string? ScanScheduleId { get; set; }
    public string? UserId { get; set; }
    public string? WorkflowId { get; set; }
    public string? TenantId { get; set; }
    public string? ScanPartition { get; set; }
    public string? AdditionalProperties { get; set; }
}
