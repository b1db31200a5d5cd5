// Stand-in for the maker's core.infrastructure package: the file DTO that services pass around, with its parts.
using jalridex.mdss.database.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class FileDto
{
    public string Id { get; set; } = string.Empty;
    public string? ObjectIdentityId { get; set; }
    public string? ObjectIdentityHash { get; set; }
    public string ScanId { get; set; } = string.Empty;
    public string StorageId { get; set; } = string.Empty;
    public string? ScanWorkflowSnapshotId { get; set; }
    public string? MetaDefenderCoreUrl { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string Hash { get; set; } = string.Empty;
    public string ObjectStorageMetadata { get; set; } = string.Empty;
    public long Size { get; set; }
    public DateTime LastModified { get; set; }
    public string StorageLocation { get; set; } = string.Empty;
    public string? PathForDisplay { get; set; }
    public Progress Progress { get; set; } = new();
    public ProcessingState ProcessingState { get; set; }
    public string ExceptionDetails { get; set; } = string.Empty;
    public DateTime Created { get; set; }
    public DateTime? DiscoveryStarted { get; set; }
    public long DiscoveryStartedDaySec { get; set; }
    public FileProcessingDetails FileProcessingDetails { get; set; } = new();
    public List<ObjectRemediationActionDto> ObjectRemediationActions { get; set; } = [];
    public List<ObjectTriggeredAction> ObjectTriggeredActions { get; set; } = [];
    public List<CoreEngine>? CoreEngines { get; set; }
    public string? ScanResultId { get; set; }
    public string? TenantId { get; set; }
    public DateTime? LastUpdated { get; set; }
    public CoreScanResultFileDto? CoreScanResultDto { get; set; }
    public CoreScanResultDto? ScanResult { get; set; }
}

public sealed class Progress
{
    public short Upload { get; set; }
    public short Scan { get; set; }
}

public sealed class FileProcessingDetails
{
    public DateTime StreamingStartedTime { get; set; }
    public DateTime StreamingCompletedTime { get; set; }
    public double StreamingTimeSpanMs { get; set; }
    public DateTime ScanCompletedTime { get; set; }
    public double ProcessingTimeSpanMs { get; set; }
    public DateTime? ProcessingFailedTime { get; set; }
    public int ProcessingRetryCount { get; set; }
}

public sealed class ObjectTriggeredAction
{
    public int ActionStatus { get; set; }
    public int TriggeredActionType { get; set; }
}

public sealed class CoreEngine
{
    public string? EngineId { get; set; }
    public string? EngineName { get; set; }
    public string? EngineVersion { get; set; }
    public string? DbVersion { get; set; }
    public DateTime? DefinitionTime { get; set; }
}

public sealed class CoreScanResultFileDto
{
    public string Id { get; set; } = string.Empty;
    public string CoreScanResult { get; set; } = string.Empty;
    public string? CoreEnginesHash { get; set; }
    public ResultI ResultI { get; set; }
    public int ScanAllResultI { get; set; }
    public int? TotalDetections { get; set; }
    public int? Vulnerabilities { get; set; }
    public long? DlpVerdict { get; set; }
    public bool? HasVulnerability { get; set; }
    public string? TenantId { get; set; }
    public string? ObjectIdentityId { get; set; }
}

public sealed class ObjectRemediationActionDto
{
    public string Id { get; set; } = string.Empty;
    public ObjectActionStates ObjectActionState { get; set; }
    public int ObjectActionType { get; set; }
    public string? TenantId { get; set; }
    public string FileId { get; set; } = string.Empty;
    public DateTime FileScanCompletedTime { get; set; }
    public List<string> Exceptions { get; set; } = [];
    public DateTime LastUpdated { get; set; }
}

/// <summary>A scan result in the maker's own shape, as some stored results are written.</summary>
public sealed class CoreScanResultDto
{
    public string? DataId { get; set; }
}
