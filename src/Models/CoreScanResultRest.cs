/*
 * Gives the JSON shape of a scan engine result as plain classes that System.Text.Json fills by the
 * snake_case name on each property. CoreScanResultRest is the root, and its properties lead to
 * nested classes for process, file, archive, engine and vulnerability data. ProcessInfo is used
 * both at the root and inside each archive entry. Value-type fields that are absent from the JSON
 * read as 0 or false and nullable ones as null, so only the nullable ones tell a missing value
 * from a zero. Nothing here converts or validates, and ToCoreScanResult carries over only the data
 * id.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

/// <summary>
/// The scan result as the scan engine reports it and as it is stored in the CoreScanResult columns.
/// It is read with default serializer options, so every JSON name is given here.
/// </summary>
public sealed class CoreScanResultRest
{
    /// <summary>
    /// Identifies the scanned item; it is the only value ToCoreScanResult passes on.
    /// </summary>
    [JsonPropertyName("data_id")]
    public string? DataId { get; set; }

    [JsonPropertyName("extracted_files")]
    public ExtractedFiles? ExtractedFiles { get; set; }

    [JsonPropertyName("scan_results")]
    public ScanResults? ScanResults { get; set; }

    /// <summary>
    /// Refers to the FileInfo class below, which wins over System.IO.FileInfo inside this
    /// namespace; code that imports both namespaces must qualify the name.
    /// </summary>
    [JsonPropertyName("file_info")]
    public FileInfo? FileInfo { get; set; }

    [JsonPropertyName("process_info")]
    public ProcessInfo? ProcessInfo { get; set; }

    [JsonPropertyName("source")]
    public string? Source { get; set; }

    [JsonPropertyName("scanned_on")]
    public string? ScannedOn { get; set; }

    [JsonPropertyName("dlp_info")]
    public DlpInfo? DlpInfo { get; set; }

    [JsonPropertyName("sbom_info")]
    public SbomInfo? SbomInfo { get; set; }

    [JsonPropertyName("vulnerability_info")]
    public VulnerabilityInfo? VulnerabilityInfo { get; set; }

    /// <summary>
    /// Keeps the engine list as the JSON gives it: each key maps to a list of engine entries, and a
    /// missing key leaves the property null.
    /// </summary>
    [JsonPropertyName("engines")]
    public Dictionary<string, List<CoreEngines>>? Engines { get; set; }

    [JsonPropertyName("session_cookie")]
    public string? SessionCookie { get; set; }

    /// <summary>The result in the maker's DTO shape.</summary>
    public jalridex.mdss.core.infrastructure.CoreScanResultDto ToCoreScanResult() => new() { DataId = DataId };
}

/// <summary>
/// Processing state of a scan; it appears at the root and again inside each archive entry, so the
/// same fields describe either one entry or the whole item.
/// </summary>
public sealed class ProcessInfo
{
    [JsonPropertyName("post_processing")]
    public PostProcessing? PostProcessing { get; set; }

    /// <summary>
    /// Plain int, so an absent value reads as 0 and cannot be told from a reported 0.
    /// </summary>
    [JsonPropertyName("progress_percentage")]
    public int ProgressPercentage { get; set; }

    [JsonPropertyName("user_agent")]
    public string? UserAgent { get; set; }

    [JsonPropertyName("profile")]
    public string? Profile { get; set; }

    /// <summary>
    /// Defaults to an empty string rather than null when the JSON omits the key.
    /// </summary>
    [JsonPropertyName("result")]
    public string Result { get; set; } = string.Empty;

    [JsonPropertyName("blocked_reason")]
    public string? BlockedReason { get; set; }

    /// <summary>
    /// Reads as false both when the scan ran and when the key is missing.
    /// </summary>
    [JsonPropertyName("file_type_skipped_scan")]
    public bool FileTypeSkippedScan { get; set; }

    [JsonPropertyName("processing_time")]
    public double ProcessingTime { get; set; }

    [JsonPropertyName("queue_time")]
    public double QueueTime { get; set; }
}

/// <summary>
/// What happened after scanning; the actions fields stay single strings exactly as sent.
/// </summary>
public sealed class PostProcessing
{
    [JsonPropertyName("sanitization_details")]
    public SanitizationDetails? SanitizationDetails { get; set; }

    [JsonPropertyName("actions_ran")]
    public string? ActionsRan { get; set; }

    [JsonPropertyName("actions_failed")]
    public string? ActionsFailed { get; set; }

    [JsonPropertyName("converted_to")]
    public string? ConvertedTo { get; set; }

    [JsonPropertyName("copy_move_destination")]
    public string? CopyMoveDestination { get; set; }

    [JsonPropertyName("converted_destination")]
    public string? ConvertedDestination { get; set; }
}

public sealed class SanitizationDetails
{
    [JsonPropertyName("failure_category")]
    public string? FailureCategory { get; set; }

    /// <summary>
    /// Held as a raw JsonElement, so any JSON shape is kept unparsed; it is null when the key is
    /// absent.
    /// </summary>
    [JsonPropertyName("details")]
    public JsonElement? Details { get; set; }
}

/// <summary>
/// Digests and type data as the engine reports them; nothing here checks the hash strings, so their
/// case and length are whatever the JSON holds.
/// </summary>
public sealed class FileInfo
{
    /// <summary>
    /// long, so sizes above the int range fit; an absent size reads as 0.
    /// </summary>
    [JsonPropertyName("file_size")]
    public long FileSize { get; set; }

    [JsonPropertyName("upload_timestamp")]
    public string? UploadTimestamp { get; set; }

    [JsonPropertyName("md5")]
    public string? Md5 { get; set; }

    [JsonPropertyName("sha1")]
    public string? Sha1 { get; set; }

    [JsonPropertyName("sha256")]
    public string? Sha256 { get; set; }

    [JsonPropertyName("file_type_category")]
    public string? FileTypeCategory { get; set; }

    [JsonPropertyName("file_type_category_cloud")]
    public string? FileTypeCategoryCloud { get; set; }

    [JsonPropertyName("file_type_description")]
    public string? FileTypeDescription { get; set; }

    [JsonPropertyName("file_type_extension")]
    public string? FileTypeExtension { get; set; }

    [JsonPropertyName("file_type_extension_cloud")]
    public string? FileTypeExtensionCloud { get; set; }

    [JsonPropertyName("display_name")]
    public string? DisplayName { get; set; }

    [JsonPropertyName("original_file_path")]
    public string? OriginalFilePath { get; set; }
}

/// <summary>
/// Per-engine details and the overall result of one scan.
/// </summary>
public sealed class ScanResults
{
    /// <summary>
    /// Starts as an empty dictionary, so a result with no scan_details key still enumerates as
    /// empty rather than null.
    /// </summary>
    [JsonPropertyName("scan_details")]
    public Dictionary<string, EngineResult> ScanDetails { get; set; } = [];

    [JsonPropertyName("data_id")]
    public string? DataId { get; set; }

    /// <summary>
    /// ScanAllResultI holds a number and ScanAllResultA below holds a string; when absent they read
    /// as 0 and as empty.
    /// </summary>
    [JsonPropertyName("scan_all_result_i")]
    public int ScanAllResultI { get; set; }

    /// <summary>
    /// Kept as text; nothing here parses the time.
    /// </summary>
    [JsonPropertyName("start_time")]
    public string StartTime { get; set; } = string.Empty;

    [JsonPropertyName("total_time")]
    public double TotalTime { get; set; }

    [JsonPropertyName("total_avs")]
    public int TotalAvs { get; set; }

    [JsonPropertyName("progress_percentage")]
    public int ProgressPercentage { get; set; }

    [JsonPropertyName("scan_all_result_a")]
    public string ScanAllResultA { get; set; } = string.Empty;
}

/// <summary>
/// One engine's entry in ScanDetails, where a string key identifies it.
/// </summary>
public sealed class EngineResult
{
    [JsonPropertyName("threat_found")]
    public string? ThreatFound { get; set; }

    [JsonPropertyName("scan_result_i")]
    public int ScanResultI { get; set; }

    [JsonPropertyName("def_time")]
    public string? DefTime { get; set; }

    [JsonPropertyName("scan_time")]
    public double ScanTime { get; set; }

    /// <summary>
    /// Nullable, unlike ScanTime, so a missing wait time stays null while a missing scan time reads
    /// as 0.
    /// </summary>
    [JsonPropertyName("wait_time")]
    public double? WaitTime { get; set; }

    [JsonPropertyName("eng_id")]
    public string? EngId { get; set; }
}

/// <summary>
/// Summary of the entries found in an archive; its counters are nullable, so an omitted counter
/// stays null rather than 0.
/// </summary>
public sealed class ExtractedFiles
{
    [JsonPropertyName("data_id")]
    public string? DataId { get; set; }

    [JsonPropertyName("scan_result_i")]
    public int? ScanResultI { get; set; }

    [JsonPropertyName("detected_by")]
    public int? DetectedBy { get; set; }

    /// <summary>
    /// Holds FilesInArchive entries from the JSON, a different type from the FileInArchive that
    /// Archive lists on disk.
    /// </summary>
    [JsonPropertyName("files_in_archive")]
    public List<FilesInArchive>? FilesInArchive { get; set; }

    [JsonPropertyName("files_extracted_count")]
    public int? FilesExtractedCount { get; set; }
}

/// <summary>
/// One archive entry; ScanResultI and ScanAllResultI are nullable here, while ProgressPercentage
/// and FileSize read as 0 when absent.
/// </summary>
public sealed class FilesInArchive
{
    [JsonPropertyName("display_name")]
    public string DisplayName { get; set; } = string.Empty;

    [JsonPropertyName("data_id")]
    public string? DataId { get; set; }

    [JsonPropertyName("file_type")]
    public string? FileType { get; set; }

    [JsonPropertyName("file_type_description")]
    public string? FileTypeDescription { get; set; }

    [JsonPropertyName("scan_result_i")]
    public int? ScanResultI { get; set; }

    [JsonPropertyName("scan_all_result_i")]
    public int? ScanAllResultI { get; set; }

    [JsonPropertyName("detected_by")]
    public int? DetectedBy { get; set; }

    [JsonPropertyName("scanned_with")]
    public int? ScannedWith { get; set; }

    [JsonPropertyName("progress_percentage")]
    public int ProgressPercentage { get; set; }

    [JsonPropertyName("file_size")]
    public long FileSize { get; set; }

    /// <summary>
    /// Same ProcessInfo type as the root, so an entry can carry its own blocked reason and
    /// post-processing.
    /// </summary>
    [JsonPropertyName("process_info")]
    public ProcessInfo? ProcessInfo { get; set; }
}

/// <summary>
/// Wrapper whose single property is read from the JSON key result.
/// </summary>
public sealed class VulnerabilityInfo
{
    [JsonPropertyName("result")]
    public VulnerabilityInfoResult? VulnerabilityInfoResult { get; set; }
}

/// <summary>
/// The numbers here are long?, so both large values and absent ones are held; TimeStamp stays a
/// string.
/// </summary>
public sealed class VulnerabilityInfoResult
{
    [JsonPropertyName("detected_product")]
    public DetectedProduct? DetectedProduct { get; set; }

    [JsonPropertyName("code")]
    public long? Code { get; set; }

    [JsonPropertyName("hash")]
    public string? Hash { get; set; }

    [JsonPropertyName("method")]
    public long? Method { get; set; }

    [JsonPropertyName("timestamp")]
    public string? TimeStamp { get; set; }

    [JsonPropertyName("timing")]
    public long? Timing { get; set; }
}

/// <summary>
/// The product the engine matched, together with its vulnerabilities.
/// </summary>
public sealed class DetectedProduct
{
    [JsonPropertyName("has_vulnerability")]
    public bool? HasVulnerability { get; set; }

    [JsonPropertyName("is_current")]
    public bool? IsCurrent { get; set; }

    [JsonPropertyName("product")]
    public Product? Product { get; set; }

    [JsonPropertyName("remediation_link")]
    public string? RemediationLink { get; set; }

    /// <summary>
    /// Kept as a string, not the Severity enum, so whatever text the engine sends is kept
    /// unchanged.
    /// </summary>
    [JsonPropertyName("severity")]
    public string? Severity { get; set; }

    [JsonPropertyName("sig_name")]
    public string? SigName { get; set; }

    [JsonPropertyName("signature")]
    public long? Signature { get; set; }

    [JsonPropertyName("vendor")]
    public Vendor? Vendor { get; set; }

    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [JsonPropertyName("version_data")]
    public VersionData? VersionData { get; set; }

    /// <summary>
    /// Null when the key is absent; an empty JSON array gives an empty list.
    /// </summary>
    [JsonPropertyName("vulnerabilities")]
    public List<Vulnerability>? Vulnerabilities { get; set; }
}

public sealed class Product
{
    [JsonPropertyName("id")]
    public long? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

public sealed class Vendor
{
    [JsonPropertyName("id")]
    public long? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

public sealed class VersionData
{
    [JsonPropertyName("count_behind")]
    public long? CountBehind { get; set; }

    [JsonPropertyName("feed_id")]
    public long? FeedId { get; set; }

    [JsonPropertyName("version")]
    public string? Version { get; set; }
}

/// <summary>
/// One vulnerability; Severity is text while SeverityIndex is a nullable number, and both are
/// stored as sent without being checked against each other.
/// </summary>
public sealed class Vulnerability
{
    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("details")]
    public VulnerabilityDetails? Details { get; set; }

    [JsonPropertyName("severity")]
    public string? Severity { get; set; }

    [JsonPropertyName("severity_index")]
    public int? SeverityIndex { get; set; }

    [JsonPropertyName("static_id")]
    public long? StaticId { get; set; }
}

/// <summary>
/// Identifiers and references of a vulnerability; the epoch fields are strings, so no date
/// conversion happens on read.
/// </summary>
public sealed class VulnerabilityDetails
{
    [JsonPropertyName("cpe")]
    public string? Cpe { get; set; }

    [JsonPropertyName("cve")]
    public string? Cve { get; set; }

    [JsonPropertyName("cvss")]
    public Cvss? Cvss { get; set; }

    [JsonPropertyName("cvss3")]
    public Cvss3? Cvss3 { get; set; }

    [JsonPropertyName("cwe")]
    public string? Cwe { get; set; }

    [JsonPropertyName("last_modified_epoch")]
    public string? LastModifiedEpoch { get; set; }

    [JsonPropertyName("published_epoch")]
    public string? PublishedEpoch { get; set; }

    [JsonPropertyName("references")]
    public List<string>? References { get; set; }
}

/// <summary>
/// All CVSS fields, the score included, are nullable strings, so whoever reads a numeric score must
/// parse it.
/// </summary>
public sealed class Cvss
{
    [JsonPropertyName("access_complexity")]
    public string? AccessComplexity { get; set; }

    [JsonPropertyName("access_vector")]
    public string? AccessVector { get; set; }

    [JsonPropertyName("authentication")]
    public string? Authentication { get; set; }

    [JsonPropertyName("availability_impact")]
    public string? AvailabilityImpact { get; set; }

    [JsonPropertyName("confidentiality_impact")]
    public string? ConfidentialityImpact { get; set; }

    [JsonPropertyName("generated_on_epoch")]
    public string? GeneratedOnEpoch { get; set; }

    [JsonPropertyName("integrity_impact")]
    public string? IntegrityImpact { get; set; }

    [JsonPropertyName("score")]
    public string? Score { get; set; }

    [JsonPropertyName("source")]
    public string? Source { get; set; }
}

/// <summary>
/// One entry of the root's Engines lists; its bool and int fields read as false or 0 when absent.
/// </summary>
public sealed class CoreEngines
{
    [JsonPropertyName("abandoned")]
    public bool Abandoned { get; set; }

    [JsonPropertyName("active")]
    public bool Active { get; set; }

    [JsonPropertyName("def_time")]
    public string? DefTime { get; set; }

    [JsonPropertyName("download_progress")]
    public int DownloadProgress { get; set; }

    [JsonPropertyName("eng_id")]
    public string? EngId { get; set; }

    [JsonPropertyName("eng_name")]
    public string? EngName { get; set; }

    [JsonPropertyName("eng_type")]
    public string? EngType { get; set; }

    [JsonPropertyName("engine_version")]
    public string? EngineVersion { get; set; }

    /// <summary>
    /// EngineType and EngType above come from separate keys, engine_type and eng_type, and each is
    /// read on its own.
    /// </summary>
    [JsonPropertyName("engine_type")]
    public string? EngineType { get; set; }

    [JsonPropertyName("pinned")]
    public bool Pinned { get; set; }

    [JsonPropertyName("state")]
    public string? State { get; set; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("db_ver")]
    public string? DbVer { get; set; }
}
