/*
 * Defines the object graph that System.Text.Json fills from a scan-result JSON payload, with
 * CoreScanResultRestDto as the root and nested classes reached through its properties and their
 * children. Each property maps to one wire key through JsonPropertyName, so a C# name can differ
 * from its key, as ScanAllResultI does for scanAllResult_i. Members marked required must be
 * present in the JSON or deserialization throws, and must also be set in any object initializer.
 * Members not marked required fall back to null, zero or false when their key is absent. The only
 * computed logic is the root's IsFailed flag, which reads ScanResults and the post-processing
 * failure text.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mddso.Common.Models.CoreDtos;

/// <summary>
/// Core REST API scan result DTOs.
/// </summary>
public sealed class CoreScanResultRestDto
{
    /// <summary>
    /// Only ScanResults and DlpInfo on the root have public setters; every other root property is
    /// init-only, so those two are the only ones code can replace after deserialization.
    /// </summary>
    [JsonPropertyName("extractedFiles")]
    public ExtractedFilesDto? ExtractedFiles { get; init; }

    /// <summary>
    /// A null ScanResults, whether the key is missing or explicitly null, makes IsFailed return
    /// true whatever the process info says.
    /// </summary>
    [JsonPropertyName("scanResults")]
    public ScanResultsDto? ScanResults { get; set; }

    [JsonPropertyName("fileInfo")]
    public FileInfoDto? FileInfo { get; init; }

    [JsonPropertyName("processInfo")]
    public ProcessInfoDto? ProcessInfo { get; init; }

    /// <summary>
    /// The dataId key also appears in ScanResultsDto, ExtractedFilesDto and each FilesInArchiveDto;
    /// nothing here checks that the copies agree.
    /// </summary>
    [JsonPropertyName("dataId")]
    public string? DataId { get; init; }

    [JsonPropertyName("source")]
    public string? Source { get; init; }

    /// <summary>
    /// ScannedOn is kept as the raw JSON string; no date parsing happens in this type, so a
    /// malformed value only surfaces where a caller parses it.
    /// </summary>
    [JsonPropertyName("scannedOn")]
    public string? ScannedOn { get; init; }

    [JsonPropertyName("dlpInfo")]
    public DlpInfoDto? DlpInfo { get; set; }

    [JsonPropertyName("sbomInfo")]
    public SbomInfoDto? SbomInfo { get; init; }

    [JsonPropertyName("vulnerabilityInfo")]
    public VulnerabilityInfoDto? VulnerabilityInfo { get; init; }

    /// <summary>
    /// Engine entries are grouped under string keys; the dictionary the deserializer builds uses
    /// the default comparer, so key lookups are case-sensitive.
    /// </summary>
    [JsonPropertyName("engines")]
    public Dictionary<string, IEnumerable<CoreEnginesDto>>? Engines { get; init; }

    [JsonPropertyName("sessionCookie")]
    public string? SessionCookie { get; init; }

    /// <summary>
    /// JsonIgnore keeps this computed flag out of serialized output and stops the deserializer from
    /// looking for it in input; it is recomputed on each read.
    /// </summary>
    [JsonIgnore]
    public bool IsFailed
    {
        get
        {
            if (this.ScanResults is null)
            {
                return true;
            }

            // Traces: ScanResults present and actionsFailed equal to a single space gives true,
            // since IsNullOrEmpty does not trim; ScanResults present with ProcessInfo,
            // PostProcessing or actionsFailed null gives false, because the null-conditional chain
            // yields null and IsNullOrEmpty treats null and empty alike.
            return !string.IsNullOrEmpty(this.ProcessInfo?.PostProcessing?.ActionsFailed);
        }
    }
}

/// <summary>
/// Used both by the root and by each FilesInArchiveDto, so changing a member here changes both
/// payload shapes. Result and ProgressPercentage are required, so any processInfo object missing
/// either throws, nested ones included.
/// </summary>
public sealed class ProcessInfoDto
{
    [JsonPropertyName("postProcessing")]
    public PostProcessingDto? PostProcessing { get; init; }

    [JsonPropertyName("progressPercentage")]
    public required int ProgressPercentage { get; init; }

    [JsonPropertyName("userAgent")]
    public string? UserAgent { get; init; }

    [JsonPropertyName("profile")]
    public string? Profile { get; init; }

    [JsonPropertyName("result")]
    public required string Result { get; init; }

    [JsonPropertyName("blockedReason")]
    public string? BlockedReason { get; init; }

    /// <summary>
    /// FileTypeSkippedScan, ProcessingTime and QueueTime are plain value types without required, so
    /// a missing key reads as false or 0.0 and cannot be told apart from an explicit false or zero.
    /// </summary>
    [JsonPropertyName("fileTypeSkippedScan")]
    public bool FileTypeSkippedScan { get; init; }

    [JsonPropertyName("processingTime")]
    public double ProcessingTime { get; init; }

    [JsonPropertyName("queueTime")]
    public double QueueTime { get; init; }
}

/// <summary>
/// ActionsFailed is the field IsFailed inspects; any non-empty text there marks the whole result
/// failed.
/// </summary>
public sealed class PostProcessingDto
{
    [JsonPropertyName("actionsRan")]
    public string? ActionsRan { get; init; }

    [JsonPropertyName("actionsFailed")]
    public string? ActionsFailed { get; init; }

    [JsonPropertyName("convertedTo")]
    public string? ConvertedTo { get; init; }

    [JsonPropertyName("copyMoveDestination")]
    public string? CopyMoveDestination { get; init; }

    [JsonPropertyName("convertedDestination")]
    public string? ConvertedDestination { get; init; }

    [JsonPropertyName("sanitizationDetails")]
    public SanitizationDetailsDto? SanitizationDetails { get; init; }
}

public sealed class SanitizationDetailsDto
{
    [JsonPropertyName("failureCategory")]
    public string? FailureCategory { get; init; }

    /// <summary>
    /// Details stays an untyped JsonElement, so any JSON shape is accepted and callers must check
    /// ValueKind before reading it; a missing key leaves it null.
    /// </summary>
    [JsonPropertyName("details")]
    public JsonElement? Details { get; init; }
}

/// <summary>
/// FileSize is the only required member; a fileInfo object without it throws, while the hashes,
/// type fields and names default to null.
/// </summary>
public sealed class FileInfoDto
{
    [JsonPropertyName("fileSize")]
    public required long FileSize { get; init; }

    [JsonPropertyName("uploadTimestamp")]
    public string? UploadTimestamp { get; init; }

    [JsonPropertyName("md5")]
    public string? Md5 { get; init; }

    [JsonPropertyName("sha1")]
    public string? Sha1 { get; init; }

    [JsonPropertyName("sha256")]
    public string? Sha256 { get; init; }

    [JsonPropertyName("fileTypeCategory")]
    public string? FileTypeCategory { get; init; }

    /// <summary>
    /// The cloud variants of category and extension are separate wire keys; nothing here derives
    /// one from the other.
    /// </summary>
    [JsonPropertyName("fileTypeCategoryCloud")]
    public string? FileTypeCategoryCloud { get; init; }

    [JsonPropertyName("fileTypeDescription")]
    public string? FileTypeDescription { get; init; }

    [JsonPropertyName("fileTypeExtension")]
    public string? FileTypeExtension { get; init; }

    [JsonPropertyName("fileTypeExtensionCloud")]
    public string? FileTypeExtensionCloud { get; init; }

    [JsonPropertyName("displayName")]
    public string? DisplayName { get; init; }

    [JsonPropertyName("originalFilePath")]
    public string? OriginalFilePath { get; init; }
}

/// <summary>
/// Every member except DataId is required, so a scanResults object lacking any of the other seven
/// keys throws instead of producing a partial object. Unlike most classes here, all setters are
/// public.
/// </summary>
public sealed class ScanResultsDto
{
    /// <summary>
    /// Maps a string key to one engine's result; an empty JSON object yields an empty dictionary,
    /// which still satisfies required.
    /// </summary>
    [JsonPropertyName("scanDetails")]
    public required Dictionary<string, EngineResultDto> ScanDetails { get; set; }

    [JsonPropertyName("dataId")]
    public string? DataId { get; set; }

    /// <summary>
    /// ScanAllResultI and ScanAllResultA are separate keys taken as-is; no conversion or
    /// consistency check links them.
    /// </summary>
    [JsonPropertyName("scanAllResult_i")]
    public required int ScanAllResultI { get; set; }

    /// <summary>
    /// StartTime is a raw string like ScannedOn on the root, and is not parsed here.
    /// </summary>
    [JsonPropertyName("startTime")]
    public required string StartTime { get; set; }

    [JsonPropertyName("totalTime")]
    public required double TotalTime { get; set; }

    [JsonPropertyName("totalAvs")]
    public required int TotalAvs { get; set; }

    [JsonPropertyName("progressPercentage")]
    public required int ProgressPercentage { get; set; }

    [JsonPropertyName("scanAllResult_a")]
    public required string ScanAllResultA { get; set; }
}

/// <summary>
/// ScanResultI and ScanTime are required; WaitTime is nullable, so an absent waitTime reads as null
/// rather than 0.
/// </summary>
public sealed class EngineResultDto
{
    [JsonPropertyName("threatFound")]
    public string? ThreatFound { get; init; }

    [JsonPropertyName("scanResult_i")]
    public required int ScanResultI { get; init; }

    /// <summary>
    /// DefTime stays a raw string; CoreEnginesDto carries its own DefTime under the same def_time
    /// key.
    /// </summary>
    [JsonPropertyName("def_time")]
    public string? DefTime { get; init; }

    [JsonPropertyName("scanTime")]
    public required double ScanTime { get; init; }

    [JsonPropertyName("waitTime")]
    public double? WaitTime { get; init; }

    [JsonPropertyName("engId")]
    public string? EngId { get; init; }
}

/// <summary>
/// All counters are nullable ints, so absent keys stay null; FilesExtractedCount is not checked
/// against the length of FilesInArchive.
/// </summary>
public sealed class ExtractedFilesDto
{
    [JsonPropertyName("dataId")]
    public string? DataId { get; init; }

    [JsonPropertyName("scanResult_i")]
    public int? ScanResultI { get; init; }

    [JsonPropertyName("detectedBy")]
    public int? DetectedBy { get; init; }

    [JsonPropertyName("filesInArchive")]
    public List<FilesInArchiveDto>? FilesInArchive { get; init; }

    [JsonPropertyName("filesExtractedCount")]
    public int? FilesExtractedCount { get; init; }
}

/// <summary>
/// DisplayName, ProgressPercentage and FileSize are required, so one archive entry missing any of
/// them fails the whole payload. An entry that includes processInfo also inherits the required
/// Result and ProgressPercentage of ProcessInfoDto.
/// </summary>
public sealed class FilesInArchiveDto
{
    [JsonPropertyName("displayName")]
    public required string DisplayName { get; init; }

    [JsonPropertyName("dataId")]
    public string? DataId { get; init; }

    [JsonPropertyName("fileType")]
    public string? FileType { get; init; }

    [JsonPropertyName("fileTypeDescription")]
    public string? FileTypeDescription { get; init; }

    [JsonPropertyName("scanResult_i")]
    public int? ScanResultI { get; init; }

    [JsonPropertyName("scanAllResult_i")]
    public int? ScanAllResultI { get; init; }

    [JsonPropertyName("detectedBy")]
    public int? DetectedBy { get; init; }

    [JsonPropertyName("scannedWith")]
    public int? ScannedWith { get; init; }

    [JsonPropertyName("progressPercentage")]
    public required int ProgressPercentage { get; init; }

    [JsonPropertyName("fileSize")]
    public required long FileSize { get; init; }

    /// <summary>
    /// Process info (recursive, extracted files can contain nested process info).
    /// Uses <see cref="ProcessInfoDto"/> directly as it has the same shape.
    /// </summary>
    [JsonPropertyName("processInfo")]
    public ProcessInfoDto? ProcessInfo { get; init; }
}

/// <summary>
/// The data sits one level down, so callers reach it through
/// VulnerabilityInfo?.VulnerabilityInfoResult.
/// </summary>
public sealed class VulnerabilityInfoDto
{
    [JsonPropertyName("vulnerabilityInfoResult")]
    public VulnerabilityInfoResultDto? VulnerabilityInfoResult { get; init; }
}

/// <summary>
/// Every member is nullable, so any subset of keys deserializes; Code, Method and Timing are read
/// as 64-bit integers, and a JSON number with a fractional part fails to bind to them.
/// </summary>
public sealed class VulnerabilityInfoResultDto
{
    [JsonPropertyName("code")]
    public long? Code { get; init; }

    [JsonPropertyName("hash")]
    public string? Hash { get; init; }

    [JsonPropertyName("method")]
    public long? Method { get; init; }

    [JsonPropertyName("timeStamp")]
    public string? TimeStamp { get; init; }

    [JsonPropertyName("timing")]
    public long? Timing { get; init; }

    [JsonPropertyName("detectedProduct")]
    public DetectedProductDto? DetectedProduct { get; init; }
}

/// <summary>
/// The flags are nullable bools, so an absent key is null rather than false; Signature is numeric
/// while SigName is text.
/// </summary>
public sealed class DetectedProductDto
{
    [JsonPropertyName("hasVulnerability")]
    public bool? HasVulnerability { get; init; }

    [JsonPropertyName("isCurrent")]
    public bool? IsCurrent { get; init; }

    [JsonPropertyName("product")]
    public ProductDto? Product { get; init; }

    [JsonPropertyName("remediationLink")]
    public string? RemediationLink { get; init; }

    [JsonPropertyName("severity")]
    public string? Severity { get; init; }

    [JsonPropertyName("sigName")]
    public string? SigName { get; init; }

    [JsonPropertyName("signature")]
    public long? Signature { get; init; }

    [JsonPropertyName("vendor")]
    public VendorDto? Vendor { get; init; }

    [JsonPropertyName("version")]
    public string? Version { get; init; }

    [JsonPropertyName("versionData")]
    public VersionDataDto? VersionData { get; init; }

    /// <summary>
    /// These entries use VulnerabilityDto, a different shape from the SbomVulnerabilityDto used by
    /// package entries.
    /// </summary>
    [JsonPropertyName("vulnerabilities")]
    public List<VulnerabilityDto>? Vulnerabilities { get; init; }
}

/// <summary>
/// Same shape as VendorDto but a separate type, so a change to one does not affect the other.
/// </summary>
public sealed class ProductDto
{
    [JsonPropertyName("id")]
    public long? Id { get; init; }

    [JsonPropertyName("name")]
    public string? Name { get; init; }
}

public sealed class VendorDto
{
    [JsonPropertyName("id")]
    public long? Id { get; init; }

    [JsonPropertyName("name")]
    public string? Name { get; init; }
}

/// <summary>
/// CountBehind and FeedId are nullable 64-bit integers; Version is a string independent of
/// DetectedProductDto.Version.
/// </summary>
public sealed class VersionDataDto
{
    [JsonPropertyName("countBehind")]
    public long? CountBehind { get; init; }

    [JsonPropertyName("feedId")]
    public long? FeedId { get; init; }

    [JsonPropertyName("version")]
    public string? Version { get; init; }
}

/// <summary>
/// SeverityIndex is numeric alongside the text Severity; nothing here keeps the two in step.
/// </summary>
public sealed class VulnerabilityDto
{
    [JsonPropertyName("description")]
    public string? Description { get; init; }

    [JsonPropertyName("details")]
    public VulnerabilityDetailsDto? Details { get; init; }

    [JsonPropertyName("severity")]
    public string? Severity { get; init; }

    [JsonPropertyName("severityIndex")]
    public int? SeverityIndex { get; init; }

    [JsonPropertyName("staticId")]
    public long? StaticId { get; init; }
}

/// <summary>
/// The epoch fields are strings, so under default serializer options a JSON number in
/// lastModifiedEpoch or publishedEpoch fails to bind; References is null, not empty, when absent.
/// </summary>
public sealed class VulnerabilityDetailsDto
{
    [JsonPropertyName("cpe")]
    public string? Cpe { get; init; }

    [JsonPropertyName("cve")]
    public string? Cve { get; init; }

    [JsonPropertyName("cvss")]
    public CvssDto? Cvss { get; init; }

    [JsonPropertyName("cvss3")]
    public Cvss3Dto? Cvss3 { get; init; }

    [JsonPropertyName("cwe")]
    public string? Cwe { get; init; }

    [JsonPropertyName("lastModifiedEpoch")]
    public string? LastModifiedEpoch { get; init; }

    [JsonPropertyName("publishedEpoch")]
    public string? PublishedEpoch { get; init; }

    [JsonPropertyName("references")]
    public List<string>? References { get; init; }
}

/// <summary>
/// Every member, Score included, is a string, so a numeric score must be parsed by the caller, and
/// under default options a bare JSON number here fails deserialization.
/// </summary>
public sealed class CvssDto
{
    [JsonPropertyName("accessComplexity")]
    public string? AccessComplexity { get; init; }

    [JsonPropertyName("accessVector")]
    public string? AccessVector { get; init; }

    [JsonPropertyName("authentication")]
    public string? Authentication { get; init; }

    [JsonPropertyName("availabilityImpact")]
    public string? AvailabilityImpact { get; init; }

    [JsonPropertyName("confidentialityImpact")]
    public string? ConfidentialityImpact { get; init; }

    [JsonPropertyName("generatedOnEpoch")]
    public string? GeneratedOnEpoch { get; init; }

    [JsonPropertyName("integrityImpact")]
    public string? IntegrityImpact { get; init; }

    [JsonPropertyName("score")]
    public string? Score { get; init; }

    [JsonPropertyName("source")]
    public string? Source { get; init; }
}

/// <summary>
/// As in CvssDto, BaseScore, ExploitabilityScore and ImpactScore are strings, and VectorString is
/// kept whole rather than split into the other fields.
/// </summary>
public sealed class Cvss3Dto
{
    [JsonPropertyName("attackComplexity")]
    public string? AttackComplexity { get; init; }

    [JsonPropertyName("attackVector")]
    public string? AttackVector { get; init; }

    [JsonPropertyName("availabilityImpact")]
    public string? AvailabilityImpact { get; init; }

    [JsonPropertyName("baseScore")]
    public string? BaseScore { get; init; }

    [JsonPropertyName("baseSeverity")]
    public string? BaseSeverity { get; init; }

    [JsonPropertyName("confidentialityImpact")]
    public string? ConfidentialityImpact { get; init; }

    [JsonPropertyName("exploitabilityScore")]
    public string? ExploitabilityScore { get; init; }

    [JsonPropertyName("impactScore")]
    public string? ImpactScore { get; init; }

    [JsonPropertyName("integrityImpact")]
    public string? IntegrityImpact { get; init; }

    [JsonPropertyName("privilegesRequired")]
    public string? PrivilegesRequired { get; init; }

    [JsonPropertyName("scope")]
    public string? Scope { get; init; }

    [JsonPropertyName("userInteraction")]
    public string? UserInteraction { get; init; }

    [JsonPropertyName("vectorString")]
    public string? VectorString { get; init; }
}

/// <summary>
/// Both members are settable, and the root's DlpInfo is settable too, so this section can be
/// replaced or edited after deserialization.
/// </summary>
public sealed class DlpInfoDto
{
    /// <summary>
    /// The JSON nests hits twice: this hits key holds an object whose own hits key holds the list,
    /// so reading entries takes DlpInfo?.Hits?.Hits.
    /// </summary>
    [JsonPropertyName("hits")]
    public DlpInfoHitDto? Hits { get; set; }

    [JsonPropertyName("verdict")]
    public long? Verdict { get; set; }
}

public sealed class DlpInfoHitDto
{
    [JsonPropertyName("displayName")]
    public string? DisplayName { get; init; }

    [JsonPropertyName("hits")]
    public List<HitEntryDto>? Hits { get; init; }
}

/// <summary>
/// Certainty comes both as text and as a 64-bit CertaintyScore; Severity uses HitEntrySeverity and
/// is null when absent.
/// </summary>
public sealed class HitEntryDto
{
    [JsonPropertyName("after")]
    public string? After { get; init; }

    [JsonPropertyName("before")]
    public string? Before { get; init; }

    [JsonPropertyName("hit")]
    public string? Hit { get; init; }

    [JsonPropertyName("certainty")]
    public string? Certainty { get; init; }

    [JsonPropertyName("certaintyScore")]
    public long? CertaintyScore { get; init; }

    [JsonPropertyName("severity")]
    public HitEntrySeverity? Severity { get; init; }
}

/// <summary>
/// Both sections are optional and settable, so a payload with sbomInfo but no overviewReport still
/// binds.
/// </summary>
public sealed class SbomInfoDto
{
    [JsonPropertyName("finalVerdict")]
    public FinalVerdictDto? FinalVerdict { get; set; }

    [JsonPropertyName("overviewReport")]
    public OverviewReportDto? OverviewReport { get; set; }
}

/// <summary>
/// Blocked and Verdict are required; only Blocked has a setter, so code may change it after
/// deserialization while Verdict and Severity stay fixed. Severity is not required, so an absent
/// severity key leaves its type's default value.
/// </summary>
public sealed class FinalVerdictDto
{
    [JsonPropertyName("blocked")]
    public required bool Blocked { get; set; }

    [JsonPropertyName("severity")]
    public SeverityDto Severity { get; init; }

    [JsonPropertyName("verdict")]
    public required string Verdict { get; init; }
}

/// <summary>
/// All four counts are required ints; a missing key throws rather than counting as zero.
/// </summary>
public sealed class LicensingIssuesDto
{
    [JsonPropertyName("allowed")]
    public required int Allowed { get; set; }

    [JsonPropertyName("blocked")]
    public required int Blocked { get; set; }

    [JsonPropertyName("unknown")]
    public required int Unknown { get; set; }

    [JsonPropertyName("unsupported")]
    public required int Unsupported { get; set; }
}

/// <summary>
/// Same five buckets as VulnerabilityCountsDto, but with setters, so the counts can be changed
/// after construction.
/// </summary>
public sealed class VulnerabilityIssuesDto
{
    [JsonPropertyName("critical")]
    public required int Critical { get; set; }

    [JsonPropertyName("high")]
    public required int High { get; set; }

    [JsonPropertyName("medium")]
    public required int Medium { get; set; }

    [JsonPropertyName("low")]
    public required int Low { get; set; }

    [JsonPropertyName("unknown")]
    public required int Unknown { get; set; }
}

/// <summary>
/// Steps carries per-step ContainerPackageDto lists while Packages carries SourceCodePackageDto
/// entries directly; both are nullable and nothing here requires either. VulnerabilityCount and
/// VulnerabilityCounts are separate keys with no enforced relation.
/// </summary>
public sealed class OverviewReportDto
{
    [JsonPropertyName("steps")]
    public List<SbomStepDto>? Steps { get; set; }

    [JsonPropertyName("packages")]
    public IList<SourceCodePackageDto>? Packages { get; set; }

    [JsonPropertyName("vulnerabilityCount")]
    public int? VulnerabilityCount { get; init; }

    [JsonPropertyName("vulnerabilityCounts")]
    public VulnerabilityCountsDto? VulnerabilityCounts { get; init; }

    [JsonPropertyName("hasPeInfo")]
    public bool? HasPeInfo { get; init; }

    [JsonPropertyName("timestamp")]
    public string? Timestamp { get; init; }
}

/// <summary>
/// Shared by overview reports, both package types and dependencies. All five buckets are required,
/// so {"critical":1,"high":0,"medium":2,"low":0} without unknown throws a JsonException instead of
/// reading unknown as 0.
/// </summary>
public sealed class VulnerabilityCountsDto
{
    [JsonPropertyName("critical")]
    public required int Critical { get; init; }

    [JsonPropertyName("high")]
    public required int High { get; init; }

    [JsonPropertyName("medium")]
    public required int Medium { get; init; }

    [JsonPropertyName("low")]
    public required int Low { get; init; }

    [JsonPropertyName("unknown")]
    public required int Unknown { get; init; }
}

/// <summary>
/// Ecosystem, Group and Uid are required here, whereas SourceCodePackageDto requires Target and
/// leaves Uid optional; OsName and Arch exist only on this type.
/// </summary>
public sealed class ContainerPackageDto
{
    [JsonPropertyName("authors")]
    public string? Authors { get; init; }

    [JsonPropertyName("arch")]
    public string? Arch { get; init; }

    [JsonPropertyName("ecosystem")]
    public required string Ecosystem { get; init; }

    [JsonPropertyName("group")]
    public required string Group { get; init; }

    [JsonPropertyName("archive")]
    public bool? Archive { get; init; }

    [JsonPropertyName("executable")]
    public bool? Executable { get; init; }

    [JsonPropertyName("uid")]
    public required string Uid { get; init; }

    [JsonPropertyName("licenses")]
    public LicensesDto? Licenses { get; set; }

    [JsonPropertyName("osName")]
    public string? OsName { get; init; }

    [JsonPropertyName("packageType")]
    public string? PackageType { get; init; }

    [JsonPropertyName("latest")]
    public LatestPackageInfoDto? Latest { get; init; }

    [JsonPropertyName("hashes")]
    public IList<HashDto>? Hashes { get; init; }

    /// <summary>
    /// Licenses, Vulnerabilities, VulnerabilityCounts and UpToDate have setters while the identity
    /// fields are init-only, so only these can be changed after deserialization.
    /// </summary>
    [JsonPropertyName("vulnerabilities")]
    public List<SbomVulnerabilityDto>? Vulnerabilities { get; set; }

    [JsonPropertyName("vulnerabilityCounts")]
    public VulnerabilityCountsDto? VulnerabilityCounts { get; set; }

    [JsonPropertyName("dependencies")]
    public List<DependencyDto>? Dependencies { get; init; }

    [JsonPropertyName("upToDate")]
    public bool? UpToDate { get; set; }
}

/// <summary>
/// Version is the only member and is settable; both package types reference this type through
/// Latest.
/// </summary>
public sealed class LatestPackageInfoDto
{
    [JsonPropertyName("version")]
    public string? Version { get; set; }
}

/// <summary>
/// Id and Source are required and Type is the only settable member; FixedVersions is a single
/// string, not a list like Cwes and Aliases.
/// </summary>
public sealed class SbomVulnerabilityDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("source")]
    public required string Source { get; init; }

    [JsonPropertyName("severity")]
    public SeverityDto Severity { get; init; }

    [JsonPropertyName("fixedVersions")]
    public string? FixedVersions { get; init; }

    [JsonPropertyName("cwes")]
    public IList<string>? Cwes { get; init; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("aliases")]
    public IList<string>? Aliases { get; init; }

    [JsonPropertyName("epss")]
    public EpssDto? Epss { get; init; }

    [JsonPropertyName("ratings")]
    public IList<CveRatingDto>? Ratings { get; init; }
}

/// <summary>
/// Command, Packages and Step are required, so a step object must include a packages array even
/// when it is empty; Severity is nullable here, unlike FinalVerdictDto.Severity.
/// </summary>
public sealed class SbomStepDto
{
    [JsonPropertyName("command")]
    public required string Command { get; set; }

    [JsonPropertyName("packages")]
    public required List<ContainerPackageDto> Packages { get; set; }

    [JsonPropertyName("step")]
    public required int Step { get; set; }

    [JsonPropertyName("sha256")]
    public string? Sha256 { get; set; }

    [JsonPropertyName("severity")]
    public SeverityDto? Severity { get; set; }
}

/// <summary>
/// Ecosystem, Group and Target are required; Target also has a setter while Ecosystem and Group are
/// init-only. Uid is optional here but required on ContainerPackageDto, so building one from this
/// type needs a Uid supplied.
/// </summary>
public sealed class SourceCodePackageDto
{
    [JsonPropertyName("authors")]
    public string? Authors { get; set; }

    [JsonPropertyName("ecosystem")]
    public required string Ecosystem { get; init; }

    [JsonPropertyName("group")]
    public required string Group { get; init; }

    [JsonPropertyName("archive")]
    public bool? Archive { get; set; }

    [JsonPropertyName("executable")]
    public bool? Executable { get; set; }

    [JsonPropertyName("uid")]
    public string? Uid { get; set; }

    [JsonPropertyName("licenses")]
    public LicensesDto? Licenses { get; set; }

    [JsonPropertyName("target")]
    public required string Target { get; set; }

    [JsonPropertyName("packageType")]
    public string? PackageType { get; set; }

    [JsonPropertyName("latest")]
    public LatestPackageInfoDto? Latest { get; init; }

    [JsonPropertyName("hashes")]
    public IList<HashDto>? Hashes { get; set; }

    [JsonPropertyName("vulnerabilities")]
    public IList<SbomVulnerabilityDto>? Vulnerabilities { get; set; }

    [JsonPropertyName("vulnerabilityCounts")]
    public VulnerabilityCountsDto? VulnerabilityCounts { get; set; }

    [JsonPropertyName("dependencies")]
    public IList<DependencyDto>? Dependencies { get; set; }

    [JsonPropertyName("upToDate")]
    public bool? UpToDate { get; set; }
}

/// <summary>
/// Every member is settable and none is required; Abandoned, Active, Pinned and DownloadProgress
/// default to false or 0 when absent. The keys engType, engine_type and type are three separate
/// wire keys, each bound to its own property.
/// </summary>
public sealed class CoreEnginesDto
{
    [JsonPropertyName("abandoned")]
    public bool Abandoned { get; set; }

    [JsonPropertyName("active")]
    public bool Active { get; set; }

    [JsonPropertyName("def_time")]
    public string? DefTime { get; set; }

    [JsonPropertyName("downloadProgress")]
    public int DownloadProgress { get; set; }

    [JsonPropertyName("engId")]
    public string? EngId { get; set; }

    [JsonPropertyName("engName")]
    public string? EngName { get; set; }

    [JsonPropertyName("engType")]
    public string? EngType { get; set; }

    [JsonPropertyName("engineVersion")]
    public string? EngineVersion { get; set; }

    [JsonPropertyName("engine_type")]
    public string? EngineType { get; set; }

    [JsonPropertyName("pinned")]
    public bool Pinned { get; set; }

    [JsonPropertyName("state")]
    public string? State { get; set; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("dbVer")]
    public string? DbVer { get; set; }
}

/// <summary>
/// Id is required and init-only; Url, Category and UsageRestriction are settable.
/// </summary>
public sealed class LicenseInfoDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }

    [JsonPropertyName("category")]
    public string? Category { get; set; }

    [JsonPropertyName("usageRestriction")]
    public UsageRestrictionDto? UsageRestriction { get; set; }
}

/// <summary>
/// Ecosystem and Group are required; a dependency carries counts but no vulnerability list.
/// </summary>
public sealed class DependencyDto
{
    [JsonPropertyName("ecosystem")]
    public required string Ecosystem { get; init; }

    [JsonPropertyName("group")]
    public required string Group { get; init; }

    [JsonPropertyName("vulnerabilityCounts")]
    public VulnerabilityCountsDto? VulnerabilityCounts { get; init; }
}

/// <summary>
/// Sha256 is required, so a hashes entry carrying only other keys throws.
/// </summary>
public sealed class HashDto
{
    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }
}

/// <summary>
/// Three independent string sequences; an absent key leaves null rather than an empty sequence.
/// </summary>
public sealed class UsageRestrictionDto
{
    [JsonPropertyName("permissions")]
    public IEnumerable<string>? Permissions { get; init; }

    [JsonPropertyName("conditions")]
    public IEnumerable<string>? Conditions { get; init; }

    [JsonPropertyName("limitations")]
    public IEnumerable<string>? Limitations { get; init; }
}

/// <summary>
/// Allowed and Blocked are separate nullable sequences; nothing checks that a license id does not
/// appear in both.
/// </summary>
public sealed class LicensesDto
{
    [JsonPropertyName("allowed")]
    public IEnumerable<LicenseInfoDto>? Allowed { get; set; }

    [JsonPropertyName("blocked")]
    public IEnumerable<LicenseInfoDto>? Blocked { get; set; }
}

/// <summary>
/// Date stays a raw string; Percentile and Score are nullable doubles, null when absent.
/// </summary>
public sealed class EpssDto
{
    [JsonPropertyName("date")]
    public string? Date { get; init; }

    [JsonPropertyName("percentile")]
    public double? Percentile { get; init; }

    [JsonPropertyName("score")]
    public double? Score { get; init; }
}

/// <summary>
/// Score is numeric here, unlike the string scores in CvssDto and Cvss3Dto; Source is a nested
/// object whose only field is Name.
/// </summary>
public sealed class CveRatingDto
{
    [JsonPropertyName("method")]
    public string? Method { get; init; }

    [JsonPropertyName("score")]
    public double? Score { get; init; }

    [JsonPropertyName("severity")]
    public string? Severity { get; init; }

    [JsonPropertyName("source")]
    public CveRatingSourceDto? Source { get; init; }
}

public sealed class CveRatingSourceDto
{
    [JsonPropertyName("name")]
    public string? Name { get; init; }
}
