// Stand-in for the maker's database.common package: the scan engine's rows (files, scan results, identities, settings, ...).
using System.ComponentModel.DataAnnotations.Schema;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.database.common;

public class File
{
    public string Id { get; set; } = string.Empty;
    public DateTime ScanCompletedTime { get; set; }
    public string ScanId { get; set; } = string.Empty;
    public string StorageId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string? PathForDisplay { get; set; }
    public string Hash { get; set; } = string.Empty;
    public long Size { get; set; }
    public string? MimeType { get; set; }
    public bool? IsArchive { get; set; }
    public int Status { get; set; }
    public string? ProcessInfo { get; set; }
    public ProcessingState ProcessingState { get; set; }
    public string? ScanResultId { get; set; }
    public CoreScanResult? ScanResult { get; set; }
    public DateTime? StreamingStartedTime { get; set; }
    public DateTime? StreamingCompletedTime { get; set; }
    public double? StreamingTimeSpanMs { get; set; }
    public double? ProcessingTimeSpanMs { get; set; }
    public DateTime? ProcessingFailedTime { get; set; }
    public int? ProcessingRetryCount { get; set; }
    public short ProcessingProgress { get; set; }
    public short ProgressUpload { get; set; }
    public short ProgressScan { get; set; }
    public DateTime? DiscoveryStarted { get; set; }
    public long DiscoveryStartedDaySec { get; set; }
    public DateTime Created { get; set; }
    public DateTime LastModified { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? ObjectIdentityId { get; set; }
    public string? ObjectIdentityHash { get; set; }
    public ObjectIdentity? ObjectIdentity { get; set; }
    public string? ScanWorkflowSnapshotId { get; set; }
    public string? MetaDefenderCoreUrl { get; set; }
    public string ObjectStorageMetadata { get; set; } = string.Empty;
    public string StorageLocation { get; set; } = string.Empty;
    public string? ExceptionDetails { get; set; }
    public bool SkippedScan { get; set; }
    public string? TenantId { get; set; }
    public string? OriginalFilePath { get; set; }
    public string? FileType { get; set; }
    public string? TmpFileName { get; set; }
    public int ReceiveState { get; set; }
    public ICollection<ObjectRemediationAction> ObjectRemediationActions { get; set; } = [];

    [Column(TypeName = "jsonb")]
    public List<FileTriggeredAction> ObjectTriggeredActions { get; set; } = [];

    public ICollection<FileVersion> Versions { get; set; } = [];
}

public sealed class FileTriggeredAction
{
    public int ActionStatus { get; set; }
    public int TriggeredActionType { get; set; }
}

public class FileVersion
{
    public string Id { get; set; } = string.Empty;
    public DateTime ScanCompletedTime { get; set; }
    public File? File { get; set; }
    public string? ObjectIdentityId { get; set; }
    public string? ObjectIdentityHash { get; set; }
    public ObjectIdentity? ObjectIdentity { get; set; }
    public string? ScanResultId { get; set; }
    public CoreScanResult? ScanResult { get; set; }
}

/// <summary>
/// The result columns a scan result and an archive child result share. The JSON text is declared here
/// because a member may not carry the name of its own class.
/// </summary>
public abstract class ScanResultBase
{
    public string Id { get; set; } = string.Empty;
    public string CoreScanResult { get; set; } = string.Empty;
    public ResultI ResultI { get; set; }
    public int ScanAllResultI { get; set; }
    public int? Vulnerabilities { get; set; }
    public bool? HasVulnerability { get; set; }
    public long? DlpVerdict { get; set; }
    public int? TotalDetections { get; set; }
    public string? TenantId { get; set; }
}

public class CoreScanResult : ScanResultBase
{
    public string? CoreEnginesHash { get; set; }
    public string? ObjectIdentityId { get; set; }
    public string? ObjectIdentityHash { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? ScanInstanceUrl { get; set; }

    public CoreEnginesInformation? CoreEnginesInformation { get; set; }

    public ICollection<ArchiveScanResult>? ArchiveScanResults { get; set; }
    public ICollection<File>? Files { get; set; }
    public ObjectIdentity? ObjectIdentity { get; set; }
}

public sealed class CoreEnginesInformation
{
    public List<CoreEngineInformation> Engines { get; set; } = [];
}

public sealed class CoreEngineInformation
{
    public string? EngineId { get; set; }
    public string? EngineName { get; set; }
    public string? EngineVersion { get; set; }
    public string? DbVersion { get; set; }
    public DateTime? DefinitionTime { get; set; }
}

public class ArchiveScanResult : ScanResultBase
{
    public string ScanResultId { get; set; } = string.Empty;
    public string? ParentId { get; set; }
}

public sealed record CoreScanResultHeader(string Id, DateTime? LastUpdated, string? ScanInstanceUrl);

public class ObjectIdentity
{
    public string Id { get; set; } = string.Empty;
    public string ObjectIdentityHash { get; set; } = string.Empty;
    public ProcessingType ProcessingType { get; set; }
    public ICollection<ObjectIdentityAction> ObjectIdentityActions { get; set; } = [];
    public ICollection<ObjectIdentityAction> LinkedObjectIdentityActions { get; set; } = [];
    public ICollection<File> Files { get; set; } = [];
    public ICollection<CoreScanResult> ScanResults { get; set; } = [];
    public string? TenantId { get; set; }
}

public class ObjectIdentityAction
{
    public string Id { get; set; } = string.Empty;
    public string ObjectIdentityId { get; set; } = string.Empty;
    public ObjectIdentity? ObjectIdentity { get; set; }
    public string? LinkedObjectIdentityId { get; set; }
    public ObjectIdentity? LinkedObjectIdentity { get; set; }
}

public class ObjectRemediationAction
{
    public string Id { get; set; } = string.Empty;
    public File? File { get; set; }
    public string FileId { get; set; } = string.Empty;
    public DateTime FileScanCompletedTime { get; set; }
    public ObjectActionStates ObjectActionState { get; set; }
    public int ObjectActionType { get; set; }
    public IEnumerable<string>? Exceptions { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; set; }
}

public class Settings
{
    public string Id { get; set; } = Guid.CreateVersion7().ToString();
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; }
    public string? TenantId { get; set; }
}

public class Tenant
{
    public string Id { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
}

public class SsoConfig
{
    public string Id { get; set; } = string.Empty;
    public SingleSignOnProvider SsoProvider { get; set; }
    public SingleSignOnType SsoType { get; set; }
    public string? TenantId { get; set; }
}

public class RetentionConfig
{
    public string Id { get; set; } = string.Empty;
    public string? TenantId { get; set; }
}

public class Onboarding
{
    public string Id { get; set; } = string.Empty;
    public string? TenantId { get; set; }
}

public class OcmInformation
{
    public string Id { get; set; } = string.Empty;
    public string? TenantId { get; set; }
}

public class ReEncryptionSaga
{
    public string Id { get; set; } = string.Empty;
}

public class Certificate
{
    public string Id { get; set; } = string.Empty;
}

public class DailyScanStats
{
    public string Id { get; set; } = string.Empty;
    public string ScanId { get; set; } = string.Empty;
}

public class MdssEvent
{
    public string Id { get; set; } = string.Empty;
    public string EventName { get; set; } = string.Empty;
    public string? TenantId { get; set; }
}

public sealed class PostgreSqlVersion
{
    public string Version { get; set; } = string.Empty;
}

public sealed class TelemetryConfig
{
    public bool IsEnabled { get; set; }
    public bool AutoInstrumentation { get; set; }
    public OptelCollector[] OptelCollectors { get; set; } = [];
}

public sealed class OptelCollector
{
    public OptelCollectorEndpoint? MetricEndpoint { get; set; }
    public OptelCollectorEndpoint? TraceEndpoint { get; set; }
}

public sealed class OptelCollectorEndpoint
{
    public string EndpointUrl { get; set; } = string.Empty;
    public string? EndpointApiKey { get; set; }
    public OptelCollectorEndpointProtocol Protocol { get; set; }
}
