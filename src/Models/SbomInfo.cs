using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Models;

/// <summary>
/// Root of a scan result. Both parts have no initializer and are not required, so a payload missing
/// either key deserializes with that property left null.
/// </summary>
[Serializable]
public sealed class SbomInfo
{
    /// <summary>
    /// Carries the verdict plus the overall licence and vulnerability tallies that decide it.
    /// </summary>
    [JsonPropertyName("final_verdict")]
    public FinalVerdict FinalVerdict { get; set; }

    [JsonPropertyName("overview_report")]
    public OverviewReport OverviewReport { get; set; }

    /// <summary>
    /// Only settable during construction or deserialization; later code cannot overwrite it.
    /// </summary>
    [JsonPropertyName("result_template_hash")]
    public string ResultTemplateHash { get; init; }
}

[Serializable]
public sealed class FinalVerdict
{
    /// <summary>
    /// Nullable so an absent "blocked" key stays distinguishable from an explicit false.
    /// </summary>
    [JsonPropertyName("blocked")]
    public bool? Blocked { get; set; }

    /// <summary>
    /// Details about the package counts affected by licensing issues
    /// </summary>
    [JsonPropertyName("licensing_package_counts")]
    public LicensingIssues LicensingPackageCounts { get; init; }

    /// <summary>
    /// The overall severity level of the verdict
    /// </summary>
    [JsonPropertyName("severity")]
    [JsonConverter(typeof(LenientSeverityConverter))]
    public Severity? Severity { get; init; }

    /// <summary>
    /// Total number of packages in the scan
    /// </summary>
    [JsonPropertyName("total_package_count")]
    public int? TotalPackageCount { get; set; }

    /// <summary>
    /// The final verdict of the scan (e.g., "Deny", "Allow", "Review")
    /// </summary>
    [JsonPropertyName("verdict")]
    public required string Verdict { get; init; } // "Deny", etc.

    /// <summary>
    /// Explanation of the verdict
    /// </summary>
    [JsonPropertyName("verdict_explanation")]
    public required IList<string> VerdictExplanation { get; set; }

    /// <summary>
    /// Details about the vulnerability counts found in the scan
    /// </summary>
    [JsonPropertyName("vulnerability_counts")]
    public required VulnerabilityIssues VulnerabilityCounts { get; init; }

    /// <summary>
    /// Number of packages with any vulnerabilities (directly affected + through dependency chain)
    /// </summary>
    [JsonPropertyName("vulnerable_package_count")]
    public required int VulnerablePackageCount { get; init; }
}

/// <summary>
/// Licence tallies by category; all four are required, so a payload missing any key fails to
/// deserialize rather than reading as zero.
/// </summary>
[Serializable]
public sealed class LicensingIssues
{
    /// <summary>
    /// Count of packages with allowed licences
    /// </summary>
    [JsonPropertyName("allowed")]
    public required int Allowed { get; set; }

    /// <summary>
    /// Count of packages with blocked licences
    /// </summary>
    [JsonPropertyName("blocked")]
    public required int Blocked { get; set; }

    /// <summary>
    /// Count of packages with unknown licences
    /// </summary>
    [JsonPropertyName("unknown")]
    public required int Unknown { get; set; }

    /// <summary>
    /// Count of packages with unsupported licences
    /// </summary>
    [JsonPropertyName("unsupported")]
    public required int Unsupported { get; set; }
}

/// <summary>
/// Same five severity buckets and JSON names as VulnerabilityCounts; the two types are separate and
/// not interchangeable, although a payload fits either.
/// </summary>
[Serializable]
public sealed class VulnerabilityIssues
{
    /// <summary>
    /// Count of critical vulnerabilities
    /// </summary>
    [JsonPropertyName("critical")]
    public required int Critical { get; set; }

    /// <summary>
    /// Count of high vulnerabilities
    /// </summary>
    [JsonPropertyName("high")]
    public required int High { get; set; }

    /// <summary>
    /// Count of medium vulnerabilities
    /// </summary>
    [JsonPropertyName("medium")]
    public required int Medium { get; set; }

    /// <summary>
    /// Count of low vulnerabilities
    /// </summary>
    [JsonPropertyName("low")]
    public required int Low { get; set; }

    /// <summary>
    /// Count of vulnerabilities with unknown severity
    /// </summary>
    [JsonPropertyName("unknown")]
    public required int Unknown { get; set; }
}

/// <summary>
/// Scan overview. Direct and dependency-chain figures are kept in separate properties; the
/// dependency ones are all nullable and may be absent.
/// </summary>
[Serializable]
public sealed class OverviewReport
{
    /// <summary>
    /// Indicates if this is a partial report (e.g., scan pre-finished)
    /// </summary>
    [JsonPropertyName("is_partial_report")]
    public required bool IsPartialReport { get; set; }

    /// <summary>
    /// OS information if available
    /// </summary>
    [JsonPropertyName("os_info")]
    public OsInfo? OsInfo { get; init; }

    /// <summary>
    /// The scan mode used (e.g., "Source Code", "Binary")
    /// </summary>
    [JsonPropertyName("scan_mode")]
    public required string ScanMode { get; init; }

    /// <summary>
    /// Build steps, each with its own packages and counts; null when the payload has no "steps"
    /// key.
    /// </summary>
    [JsonPropertyName("steps")]
    public List<SbomStep>? Steps { get; set; }

    /// <summary>
    /// Source-code packages; null when absent, so callers must check before iterating.
    /// </summary>
    [JsonPropertyName("packages")]
    public IList<SourceCodePackage>? Packages { get; set; }

    /// <summary>
    /// Total number of packages in the scan
    /// </summary>
    [JsonPropertyName("dependencies_package_count")]
    public int? DependenciesPackageCount { get; init; }

    /// <summary>
    /// Vulnerabilities through the dependency chain
    /// </summary>
    [JsonPropertyName("dependencies_vulnerability_count")]
    public int? DependenciesVulnerabilityCount { get; init; }

    /// <summary>
    /// Vulnerability counts through the dependency chain
    /// </summary>
    [JsonPropertyName("dependencies_vulnerability_counts")]
    public VulnerabilityCounts? DependenciesVulnerabilityCounts { get; init; }

    /// <summary>
    /// Direct vulnerabilities found
    /// </summary>
    [JsonPropertyName("vulnerability_count")]
    public int? VulnerabilityCount { get; init; }

    /// <summary>
    /// Direct vulnerability counts
    /// </summary>
    [JsonPropertyName("vulnerability_counts")]
    public VulnerabilityCounts? VulnerabilityCounts { get; init; }

    /// <summary>
    /// Indicates if PE (Portable Executable) info is available
    /// </summary>
    [JsonPropertyName("has_pe_info")]
    public bool? HasPeInfo { get; set; }

    /// <summary>
    /// Direct package count
    /// </summary>
    [JsonPropertyName("package_count")]
    public int? PackageCount { get; set; }

    /// <summary>
    /// Timestamp of the scan
    /// </summary>
    [JsonPropertyName("timestamp")]
    public string Timestamp { get; set; }

    /// <summary>
    /// Author info
    /// </summary>
    [JsonPropertyName("author")]
    public SbomAuthor? Author { get; set; }

    /// <summary>
    /// Packages impacted through the dependency chain
    /// </summary>
    [JsonPropertyName("vulnerable_dependencies_package_count")]
    public int? VulnerableDependenciesPackageCount { get; set; }

    /// <summary>
    /// Direct packages impacted by vulnerabilities
    /// </summary>
    [JsonPropertyName("vulnerable_package_count")]
    public int? VulnerablePackageCount { get; set; }
}

/// <summary>
/// Both fields are optional; an empty object deserializes to two nulls.
/// </summary>
[Serializable]
public sealed class SbomAuthor
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("tool")]
    public string? Tool { get; set; }
}

/// <summary>
/// Both fields are required, so an "os_info" object missing either key fails deserialization; the
/// whole object may still be absent.
/// </summary>
[Serializable]
public sealed class OsInfo
{
    /// <summary>
    /// The name of the operating system
    /// </summary>
    [JsonPropertyName("os_name")]
    public required string OsName { get; init; }

    /// <summary>
    /// The version of the operating system
    /// </summary>
    [JsonPropertyName("os_version")]
    public required string OsVersion { get; init; }
}

/// <summary>
/// Per-severity counts, reused for overview totals, per-step totals and per-package totals.
/// </summary>
[Serializable]
public sealed class VulnerabilityCounts
{
    /// <summary>
    /// Amount of critical vulnerabilities
    /// </summary>
    [JsonPropertyName("critical")]
    public required int Critical { get; set; }

    /// <summary>
    /// Amount of high vulnerabilities
    /// </summary>
    [JsonPropertyName("high")]
    public required int High { get; set; }

    /// <summary>
    /// Amount of medium vulnerabilities
    /// </summary>
    [JsonPropertyName("medium")]
    public required int Medium { get; set; }

    /// <summary>
    /// Amount of low vulnerabilities
    /// </summary>
    [JsonPropertyName("low")]
    public required int Low { get; set; }

    /// <summary>
    /// Amount of unidentified vulnerabilities
    /// </summary>
    [JsonPropertyName("unknown")]
    public required int Unknown { get; set; }
}

/// <summary>
/// A package found in a container build step. Ecosystem, group, uid, name and version are required;
/// everything else may be missing.
/// </summary>
[Serializable]
public sealed class ContainerPackage
{
    [JsonPropertyName("authors")]
    public string? Authors { get; init; }

    [JsonPropertyName("release_date")]
    public string? ReleaseDate { get; init; }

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

    [JsonPropertyName("structured")]
    public bool? Structured { get; init; }

    [JsonPropertyName("uid")]
    public required string Uid { get; init; }

    [JsonPropertyName("licenses")]
    public Licenses? Licenses { get; set; }

    [JsonPropertyName("os_name")]
    public string? OsName { get; init; }

    [JsonPropertyName("os_version")]
    public string? OsVersion { get; init; }

    [JsonPropertyName("package_name")]
    public required string PackageName { get; init; }

    [JsonPropertyName("latest")]
    public LatestPackageInfo? Latest { get; init; }

    [JsonPropertyName("hashes")]
    public IList<Hash>? Hashes { get; init; }

    [JsonPropertyName("package_version")]
    public required string PackageVersion { get; init; }

    /// <summary>
    /// Unlike SourceCodePackage, this is declared as a concrete List.
    /// </summary>
    [JsonPropertyName("vulnerabilities")]
    public List<SbomVulnerability>? Vulnerabilities { get; set; }

    [JsonPropertyName("vulnerability_counts")]
    public VulnerabilityCounts? VulnerabilityCounts { get; set; }

    [JsonPropertyName("dependencies")]
    public List<Dependency>? Dependencies { get; init; }

    [JsonPropertyName("package_type")]
    public string? PackageType { get; set; }

    [JsonPropertyName("up_to_date")]
    public bool? UpToDate { get; set; }

    /// <summary>
    /// Labels use the type from the Packages namespace, not a model in this file.
    /// </summary>
    [JsonPropertyName("labels")]
    public IList<Packages.PackageLabel>? Labels { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }

    [JsonPropertyName("update_frequency")]
    public UpdateFrequency? UpdateFrequency { get; set; }
}

/// <summary>
/// Version and release date stay raw strings; no date or version parsing happens during
/// deserialization.
/// </summary>
[Serializable]
public sealed class LatestPackageInfo
{
    [JsonPropertyName("version")]
    public string? Version { get; set; }
    [JsonPropertyName("release_date")]
    public string? ReleaseDate { get; set; }
}

/// <summary>
/// One reported vulnerability. Severity is a non-nullable enum, so an absent "severity" key yields
/// the enum's default value rather than null.
/// </summary>
[Serializable]
public sealed class SbomVulnerability
{
    /// <summary>
    /// Two vulnerabilities are equal when their Id strings match, whatever their severity, source
    /// or ratings. A set or Distinct over these therefore keeps one entry per Id, and which
    /// duplicate survives depends on order.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is SbomVulnerability other)
        {
            return Id == other.Id;
        }

        return false;
    }

    /// <summary>
    /// Must agree with Equals: only Id feeds the hash, so keep any new equality field out of Equals
    /// unless it is added here too.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Id);

    /// <summary>
    /// Vulnerability identifier, e.g., "CVE-2021-1234"
    /// </summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    /// <summary>
    /// Severity level of the vulnerability, e.g., "Medium"
    /// </summary>
    [JsonPropertyName("severity")]
    [JsonConverter(typeof(LenientSeverityConverter))]
    public Severity Severity { get; init; }

    /// <summary>
    /// Source of the vulnerability, e.g., "NVD"
    /// </summary>
    [JsonPropertyName("source")]
    public required string Source { get; init; }

    /// <summary>
    /// Kept as one string exactly as the service sends it.
    /// </summary>
    [JsonPropertyName("fixed_versions")]
    public string? FixedVersions { get; init; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }

    /// <summary>
    /// Defaults to an empty list when the JSON omits "cwes", but an explicit JSON null still leaves
    /// it null, so readers must check for null anyway.
    /// </summary>
    [JsonPropertyName("cwes")]
    public IList<string>? Cwes { get; init; } = [];

    [JsonPropertyName("aliases")]
    public IList<string>? Aliases { get; init; }

    /// <summary>
    /// Score and percentile stay nullable so a missing figure is not read as 0.
    /// </summary>
    [JsonPropertyName("epss")]
    public Epss? Epss { get; init; }

    /// <summary>
    /// Each rating carries its own method, score and severity string, separate from the typed
    /// Severity above.
    /// </summary>
    [JsonPropertyName("ratings")]
    public IList<CveRating>? Ratings { get; init; }
}

/// <summary>
/// One container build step. Its direct counts are required, while its dependency-chain counts are
/// optional.
/// </summary>
[Serializable]
public sealed class SbomStep
{
    [JsonPropertyName("command")]
    public required string Command { get; set; }

    [JsonPropertyName("license_status")]
    public required string LicenseStatus { get; set; }

    [JsonPropertyName("licensing_package_counts")]
    public required LicensingIssues LicensingPackageCounts { get; set; }

    [JsonPropertyName("packages")]
    public required List<ContainerPackage> Packages { get; set; }

    /// <summary>
    /// Step number as the service reports it; list position in Steps is not relied on here.
    /// </summary>
    [JsonPropertyName("step")]
    public required int Step { get; set; }

    /// <summary>
    /// Number of direct vulnerabilities found for this step
    /// </summary>
    [JsonPropertyName("vulnerability_count")]
    public required int VulnerabilityCount { get; init; }

    /// <summary>
    /// Direct vulnerabilities found for this step
    /// </summary>
    [JsonPropertyName("vulnerability_counts")]
    public required VulnerabilityCounts VulnerabilityCounts { get; init; }

    /// <summary>
    /// Number of vulnerabilities found through the dependency chain
    /// </summary>
    [JsonPropertyName("dependencies_vulnerability_count")]
    public int? DependenciesVulnerabilityCount { get; init; }

    /// <summary>
    /// Vulnerabilities found through the dependency chain
    /// </summary>
    [JsonPropertyName("dependencies_vulnerability_counts")]
    public VulnerabilityCounts? DependenciesVulnerabilityCounts { get; init; }

    /// <summary>
    /// Nullable, so a step may lack a digest.
    /// </summary>
    [JsonPropertyName("sha256")]
    public string? Sha256 { get; set; }

    /// <summary>
    /// Parsed through the same lenient converter as the other severity fields.
    /// </summary>
    [JsonPropertyName("severity")]
    [JsonConverter(typeof(LenientSeverityConverter))]
    public Severity? Severity { get; set; }

    /// <summary>
    /// Number of packages affected by this step
    /// </summary>
    [JsonPropertyName("package_count")]
    public int? PackageCount { get; set; }

    /// <summary>
    /// Number of packages with dependencies affected by this step
    /// </summary>
    [JsonPropertyName("vulnerable_dependencies_package_count")]
    public int? VulnerableDependenciesPackageCount { get; set; }

    /// <summary>
    /// Number of packages with vulnerabilities affected by this step
    /// </summary>
    [JsonPropertyName("vulnerable_package_count")]
    public int? VulnerablePackageCount { get; set; }
}

/// <summary>
/// A package found by a source-code scan. Unlike ContainerPackage, Uid is optional here while
/// Target is required.
/// </summary>
[Serializable]
public sealed class SourceCodePackage
{
    [JsonPropertyName("authors")]
    public string? Authors { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("release_date")]
    public string? ReleaseDate { get; set; }

    [JsonPropertyName("ecosystem")]
    public required string Ecosystem { get; init; }

    [JsonPropertyName("group")]
    public required string Group { get; init; }

    [JsonPropertyName("archive")]
    public bool? Archive { get; set; }

    [JsonPropertyName("executable")]
    public bool? Executable { get; set; }

    [JsonPropertyName("structured")]
    public bool? Structured { get; set; }

    [JsonPropertyName("uid")]
    public string? Uid { get; set; }

    [JsonPropertyName("licenses")]
    public Licenses? Licenses { get; set; }

    /// <summary>
    /// Name of the package e.g. openssl
    /// </summary>
    [JsonPropertyName("package_name")]
    public required string PackageName { get; init; }

    /// <summary>
    /// Version of the package e.g. 1.1.1g
    /// </summary>
    [JsonPropertyName("package_version")]
    public required string PackageVersion { get; init; }

    /// <summary>
    /// Target of the package, e.g.
    /// "grpc/examples/javanano/target/keepalive-demo-javanano-1.42.1.jar"
    /// </summary>
    [JsonPropertyName("target")]
    public required string Target { get; set; }

    /// <summary>
    /// Init-only, while most other properties of this class stay settable after construction.
    /// </summary>
    [JsonPropertyName("latest")]
    public LatestPackageInfo? Latest { get; init; }

    /// <summary>
    /// Hashes of the package
    /// </summary>
    [JsonPropertyName("hashes")]
    public IList<Hash>? Hashes { get; set; }

    /// <summary>
    /// Vulnerabilities of the package
    /// </summary>
    [JsonPropertyName("vulnerabilities")]
    public IList<SbomVulnerability>? Vulnerabilities { get; set; }

    /// <summary>
    /// Vulnerability counts of the package
    /// </summary>
    [JsonPropertyName("vulnerability_counts")]
    public VulnerabilityCounts? VulnerabilityCounts { get; set; }

    /// <summary>
    /// Typed as IList, whereas the container variant uses a concrete List.
    /// </summary>
    [JsonPropertyName("dependencies")]
    public IList<Dependency>? Dependencies { get; set; }

    [JsonPropertyName("package_type")]
    public string? PackageType { get; set; }

    [JsonPropertyName("up_to_date")]
    public bool? UpToDate { get; set; }

    [JsonPropertyName("labels")]
    public IList<Packages.PackageLabel>? Labels { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }

    [JsonPropertyName("update_frequency")]
    public UpdateFrequency? UpdateFrequency { get; set; }
}

/// <summary>
/// Holds only the label the service supplies.
/// </summary>
[Serializable]
public sealed class UpdateFrequency
{
    [JsonPropertyName("label")]
    public string? Label { get; set; }
}

/// <summary>
/// Date stays a raw string; percentile and score are kept as given.
/// </summary>
[Serializable]
public sealed class Epss
{
    [JsonPropertyName("date")]
    public string? Date { get; init; }

    [JsonPropertyName("percentile")]
    public double? Percentile { get; init; }

    [JsonPropertyName("score")]
    public double? Score { get; init; }
}

/// <summary>
/// Severity here is free text, not the Severity enum, so it gets no lenient conversion.
/// </summary>
[Serializable]
public sealed class CveRating
{
    [JsonPropertyName("method")] public string? Method { get; init; }

    [JsonPropertyName("score")] public double? Score { get; init; }

    [JsonPropertyName("severity")] public string? Severity { get; init; }

    [JsonPropertyName("source")] public CveRatingSource? Source { get; init; }
}

/// <summary>
/// Only the source name is mapped; other keys in the object are ignored.
/// </summary>
[Serializable]
public sealed class CveRatingSource
{
    [JsonPropertyName("name")] public string? Name { get; init; }
}
