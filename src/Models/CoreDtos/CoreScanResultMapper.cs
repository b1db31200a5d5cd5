/*
 * Turns a scan-result model graph into a matching graph of DTOs through ToDto extension methods.
 * Each overload copies its scalar fields and calls the ToDto of its nested objects, so one call on
 * the root maps the whole tree. Most nested members use the null-conditional operator, so a
 * missing sub-object becomes null in the DTO rather than failing. DLP hits arrive as an untyped
 * object and are decoded by the private JSON helpers at the bottom into at most one hit DTO. No
 * state is shared, so the methods can be called in any order and from any thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Mddso.Common.Models.CoreDtos;

/// <summary>
/// Holds only stateless extension methods plus private JSON helpers; every DTO is freshly built,
/// and nothing is cached between calls.
/// </summary>
public static class CoreScanResultMapper
{
    /// <summary>
    /// Root entry point: each optional section is mapped only when present, and the scalar
    /// identifiers are copied as they are. For Engines, the values are a LINQ Select that is never
    /// materialized. Each engine's CoreEngines mapping therefore runs again every time a consumer
    /// enumerates that value. ToDictionary also throws if the source yields two equal keys.
    /// </summary>
    public static CoreScanResultRestDto ToDto(this CoreScanResultRest model) =>
        new()
        {
            ExtractedFiles = model.ExtractedFiles?.ToDto(),
            ScanResults = model.ScanResults?.ToDto(),
            FileInfo = model.FileInfo?.ToDto(),
            ProcessInfo = model.ProcessInfo?.ToDto(),
            DataId = model.DataId,
            Source = model.Source,
            ScannedOn = model.ScannedOn,
            DlpInfo = model.DlpInfo?.ToDto(),
            SbomInfo = model.SbomInfo?.ToDto(),
            VulnerabilityInfo = model.VulnerabilityInfo?.ToDto(),
            Engines = model.Engines?.ToDictionary(
                kvp => kvp.Key,
                kvp => kvp.Value.Select(e => e.ToDto())
            ),
            SessionCookie = model.SessionCookie
        };

    /// <summary>
    /// Shared by the root result and by each FilesInArchive entry, so any change here affects both
    /// places a ProcessInfo appears. Only PostProcessing needs nested mapping; everything else is
    /// copied.
    /// </summary>
    public static ProcessInfoDto ToDto(this ProcessInfo model) =>
        new()
        {
            PostProcessing = model.PostProcessing?.ToDto(),
            ProgressPercentage = model.ProgressPercentage,
            UserAgent = model.UserAgent,
            Profile = model.Profile,
            Result = model.Result,
            BlockedReason = model.BlockedReason,
            FileTypeSkippedScan =  model.FileTypeSkippedScan,
            ProcessingTime = model.ProcessingTime,
            QueueTime = model.QueueTime
        };
    /// <summary>
    /// Copies the post-processing outcome; only SanitizationDetails is nested and it stays null
    /// when absent.
    /// </summary>
    public static PostProcessingDto ToDto(this PostProcessing model) =>
        new()
        {
            SanitizationDetails = model.SanitizationDetails?.ToDto(),
            ActionsRan = model.ActionsRan,
            ActionsFailed = model.ActionsFailed,
            ConvertedTo = model.ConvertedTo,
            CopyMoveDestination = model.CopyMoveDestination,
            ConvertedDestination = model.ConvertedDestination

        };

    /// <summary>
    /// Leaf mapping with no nested objects.
    /// </summary>
    public static SanitizationDetailsDto ToDto(this SanitizationDetails model) =>
        new()
        {
            FailureCategory = model.FailureCategory,
            Details = model.Details
        };

    /// <summary>
    /// Flat copy of file metadata, including the three hashes and the cloud/non-cloud type fields
    /// side by side.
    /// </summary>
    public static FileInfoDto ToDto(this FileInfo model) =>
        new()
        {
            FileSize = model.FileSize,
            UploadTimestamp = model.UploadTimestamp,
            Md5 = model.Md5,
            Sha1 = model.Sha1,
            Sha256 = model.Sha256,
            FileTypeCategory = model.FileTypeCategory,
            FileTypeCategoryCloud = model.FileTypeCategoryCloud,
            FileTypeDescription = model.FileTypeDescription,
            FileTypeExtension = model.FileTypeExtension,
            FileTypeExtensionCloud = model.FileTypeExtensionCloud,
            DisplayName = model.DisplayName,
            OriginalFilePath = model.OriginalFilePath
        };

    /// <summary>
    /// ScanDetails is dereferenced without a null check, so a ScanResults with no ScanDetails
    /// throws NullReferenceException. Unlike Engines on the root, this dictionary's values are
    /// mapped once, eagerly, as ToDictionary runs.
    /// </summary>
    public static ScanResultsDto ToDto(this ScanResults model) =>
        new()
        {
            ScanDetails = model.ScanDetails.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToDto()),
            DataId = model.DataId,
            ScanAllResultI = model.ScanAllResultI,
            StartTime = model.StartTime,
            TotalTime = model.TotalTime,
            TotalAvs = model.TotalAvs,
            ProgressPercentage = model.ProgressPercentage,
            ScanAllResultA = model.ScanAllResultA
        };

    /// <summary>
    /// Per-engine result for one ScanDetails entry; plain field copy.
    /// </summary>
    public static EngineResultDto ToDto(this EngineResult model) =>
        new()
        {
            ThreatFound = model.ThreatFound,
            ScanResultI = model.ScanResultI,
            DefTime = model.DefTime,
            ScanTime = model.ScanTime,
            WaitTime = model.WaitTime,
            EngId = model.EngId
        };

    /// <summary>
    /// FilesInArchive is turned into a List right away, so the child mappings (including each
    /// entry's ProcessInfo) run during this call. A null source list stays null rather than
    /// becoming empty.
    /// </summary>
    public static ExtractedFilesDto ToDto(this ExtractedFiles model) =>
        new()
        {
            DataId = model.DataId,
            ScanResultI = model.ScanResultI,
            DetectedBy = model.DetectedBy,
            FilesInArchive = model.FilesInArchive?.Select(f => f.ToDto()).ToList(),
            FilesExtractedCount = model.FilesExtractedCount
        };

    /// <summary>
    /// One archived file; its optional ProcessInfo reuses the same mapping as the top-level result.
    /// </summary>
    public static FilesInArchiveDto ToDto(this FilesInArchive model) =>
        new()
        {
            DisplayName = model.DisplayName,
            DataId = model.DataId,
            FileType = model.FileType,
            FileTypeDescription = model.FileTypeDescription,
            ScanResultI = model.ScanResultI,
            ScanAllResultI = model.ScanAllResultI,
            DetectedBy = model.DetectedBy,
            ProcessInfo = model.ProcessInfo?.ToDto(),
            ScannedWith = model.ScannedWith,
            ProgressPercentage = model.ProgressPercentage,
            FileSize = model.FileSize
        };


    /// <summary>
    /// Wrapper whose only content is the optional result object.
    /// </summary>
    public static VulnerabilityInfoDto ToDto(this VulnerabilityInfo model) =>
        new()
        {
            VulnerabilityInfoResult = model.VulnerabilityInfoResult?.ToDto()
        };

    /// <summary>
    /// DetectedProduct is the one nested object; the rest are copied.
    /// </summary>
    public static VulnerabilityInfoResultDto ToDto(this VulnerabilityInfoResult model) =>
        new()
        {
            DetectedProduct = model.DetectedProduct?.ToDto(),
            Code = model.Code,
            Hash = model.Hash,
            Method = model.Method,
            TimeStamp = model.TimeStamp,
            Timing = model.Timing
        };

    /// <summary>
    /// Product, Vendor, VersionData and each vulnerability are mapped only when present.
    /// Vulnerabilities is materialized into a List, so a null list stays null and an empty list
    /// stays empty.
    /// </summary>
    public static DetectedProductDto ToDto(this DetectedProduct model) =>
        new()
        {
            HasVulnerability = model.HasVulnerability,
            IsCurrent = model.IsCurrent,
            Product = model.Product?.ToDto(),
            RemediationLink = model.RemediationLink,
            Severity = model.Severity,
            SigName = model.SigName,
            Signature = model.Signature,
            Vendor = model.Vendor?.ToDto(),
            Version = model.Version,
            VersionData = model.VersionData?.ToDto(),
            Vulnerabilities = model.Vulnerabilities?.Select(v => v.ToDto()).ToList()
        };

    public static ProductDto ToDto(this Product model) =>
        new()
        {
            Id = model.Id,
            Name = model.Name
        };

    public static VendorDto ToDto(this Vendor model) =>
        new()
        {
            Id = model.Id,
            Name = model.Name
        };

    public static VersionDataDto ToDto(this VersionData model) =>
        new()
        {
            CountBehind = model.CountBehind,
            FeedId = model.FeedId,
            Version = model.Version
        };

    public static VulnerabilityDto ToDto(this Vulnerability model) =>
        new()
        {
            Description = model.Description,
            Details = model.Details?.ToDto(),
            Severity = model.Severity,
            SeverityIndex = model.SeverityIndex,
            StaticId = model.StaticId
        };

    /// <summary>
    /// Both the older Cvss block and the Cvss3 block are optional and mapped independently, so
    /// either, both or neither may be set.
    /// </summary>
    public static VulnerabilityDetailsDto ToDto(this VulnerabilityDetails model) =>
        new()
        {
            Cpe = model.Cpe,
            Cve = model.Cve,
            Cvss = model.Cvss?.ToDto(),
            Cvss3 = model.Cvss3?.ToDto(),
            Cwe = model.Cwe,
            LastModifiedEpoch = model.LastModifiedEpoch,
            PublishedEpoch = model.PublishedEpoch,
            References = model.References
        };

    public static CvssDto ToDto(this Cvss model) =>
        new()
        {
            AccessComplexity = model.AccessComplexity,
            AccessVector = model.AccessVector,
            Authentication = model.Authentication,
            AvailabilityImpact = model.AvailabilityImpact,
            ConfidentialityImpact = model.ConfidentialityImpact,
            GeneratedOnEpoch = model.GeneratedOnEpoch,
            IntegrityImpact = model.IntegrityImpact,
            Score = model.Score,
            Source = model.Source
        };

    public static Cvss3Dto ToDto(this Cvss3 model) =>
        new()
        {
            AttackComplexity = model.AttackComplexity,
            AttackVector = model.AttackVector,
            AvailabilityImpact = model.AvailabilityImpact,
            BaseScore = model.BaseScore,
            BaseSeverity = model.BaseSeverity,
            ConfidentialityImpact = model.ConfidentialityImpact,
            ExploitabilityScore = model.ExploitabilityScore,
            ImpactScore = model.ImpactScore,
            IntegrityImpact = model.IntegrityImpact,
            PrivilegesRequired = model.PrivilegesRequired,
            Scope = model.Scope,
            UserInteraction = model.UserInteraction,
            VectorString = model.VectorString
        };


    /// <summary>
    /// Hits is handed to ConvertDlpInfoHits rather than a typed ToDto, so a typed hit, an existing
    /// DTO or raw JSON all end up as a single DlpInfoHitDto or null.
    /// </summary>
    public static DlpInfoDto ToDto(this DlpInfo model) =>
        new()
        {
            Hits = ConvertDlpInfoHits(model.Hits),
            Verdict = model.Verdict
        };

    /// <summary>
    /// Typed path used when Hits already holds a DlpInfoHit; the entry list is materialized and
    /// stays null if absent.
    /// </summary>
    public static DlpInfoHitDto ToDto(this DlpInfoHit model) =>
        new()
        {
            DisplayName = model.DisplayName,
            Hits = model.Hits?.Select(h => h.ToDto()).ToList()
        };

    /// <summary>
    /// Typed counterpart of the entries built by ExtractHitEntries from JSON.
    /// </summary>
    public static HitEntryDto ToDto(this HitEntry model) =>
        new()
        {
            After = model.After,
            Before = model.Before,
            Hit = model.Hit,
            Certainty = model.Certainty,
            CertaintyScore = model.CertaintyScore,
            Severity = model.Severity
        };


    /// <summary>
    /// Both halves of the SBOM result are optional and mapped separately.
    /// </summary>
    public static SbomInfoDto ToDto(this SbomInfo model) =>
        new()
        {
            FinalVerdict = model.FinalVerdict?.ToDto(),
            OverviewReport = model.OverviewReport?.ToDto()
        };

    /// <summary>
    /// Missing values are replaced here: a null Blocked becomes false and a null Severity becomes
    /// SeverityDto.Unknown, so these two never come out null. Verdict is passed through as is.
    /// </summary>
    public static FinalVerdictDto ToDto(this FinalVerdict model) =>
        new()
        {
            Blocked = model.Blocked ?? false,
            Severity = model.Severity ?? SeverityDto.Unknown,
            Verdict = model.Verdict
        };

    /// <summary>
    /// Steps and Packages are materialized as lists when present; counts and flags are copied.
    /// </summary>
    public static OverviewReportDto ToDto(this OverviewReport model) =>
        new()
        {
            Steps = model.Steps?.Select(s => s.ToDto()).ToList(),
            Packages = model.Packages?.Select(p => p.ToDto()).ToList(),
            VulnerabilityCount = model.VulnerabilityCount,
            VulnerabilityCounts = model.VulnerabilityCounts?.ToDto(),
            HasPeInfo = model.HasPeInfo,
            Timestamp = model.Timestamp
        };

    /// <summary>
    /// Packages is read without a null check, so each step must carry a package collection
    /// (possibly empty), or this throws NullReferenceException.
    /// </summary>
    public static SbomStepDto ToDto(this SbomStep model) =>
        new()
        {
            Command = model.Command,
            Packages = model.Packages.Select(p => p.ToDto()).ToList(),
            Step = model.Step,
            Sha256 = model.Sha256,
            Severity = model.Severity
        };

    /// <summary>
    /// Same shape as the source-code package mapping except for Arch and OsName in place of Target.
    /// Every nested collection is materialized and stays null when absent.
    /// </summary>
    public static ContainerPackageDto ToDto(this ContainerPackage model) =>
        new()
        {
            Authors = model.Authors,
            Arch = model.Arch,
            Ecosystem = model.Ecosystem,
            Group = model.Group,
            Archive = model.Archive,
            Executable = model.Executable,
            Uid = model.Uid,
            Licenses = model.Licenses?.ToDto(),
            OsName = model.OsName,
            PackageType = model.PackageType,
            Latest = model.Latest?.ToDto(),
            Hashes = model.Hashes?.Select(h => h.ToDto()).ToList(),
            Vulnerabilities = model.Vulnerabilities?.Select(v => v.ToDto()).ToList(),
            VulnerabilityCounts = model.VulnerabilityCounts?.ToDto(),
            Dependencies = model.Dependencies?.Select(d => d.ToDto()).ToList(),
            UpToDate = model.UpToDate
        };

    /// <summary>
    /// Mirrors the container package mapping; Target replaces the OS and architecture fields.
    /// </summary>
    public static SourceCodePackageDto ToDto(this SourceCodePackage model) =>
        new()
        {
            Authors = model.Authors,
            Ecosystem = model.Ecosystem,
            Group = model.Group,
            Archive = model.Archive,
            Executable = model.Executable,
            Uid = model.Uid,
            Licenses = model.Licenses?.ToDto(),
            Target = model.Target,
            PackageType = model.PackageType,
            Latest = model.Latest?.ToDto(),
            Hashes = model.Hashes?.Select(h => h.ToDto()).ToList(),
            Vulnerabilities = model.Vulnerabilities?.Select(v => v.ToDto()).ToList(),
            VulnerabilityCounts = model.VulnerabilityCounts?.ToDto(),
            Dependencies = model.Dependencies?.Select(d => d.ToDto()).ToList(),
            UpToDate = model.UpToDate
        };

    /// <summary>
    /// Allowed and Blocked stay lazy sequences. Every enumeration re-runs LicenseInfo.ToDto and
    /// produces new DTO instances.
    /// </summary>
    public static LicensesDto ToDto(this Licenses model) =>
        new()
        {
            Allowed = model.Allowed?.Select(l => l.ToDto()),
            Blocked = model.Blocked?.Select(l => l.ToDto())
        };

    public static LicenseInfoDto ToDto(this LicenseInfo model) =>
        new()
        {
            Id = model.Id,
            Url = model.Url,
            Category = model.Category,
            UsageRestriction = model.UsageRestriction?.ToDto()
        };

    /// <summary>
    /// Copies the permission, condition and limitation collections without mapping their elements.
    /// </summary>
    public static UsageRestrictionDto ToDto(this UsageRestriction model) =>
        new()
        {
            Permissions = model.Permissions,
            Conditions = model.Conditions,
            Limitations = model.Limitations
        };

    public static LatestPackageInfoDto ToDto(this LatestPackageInfo model) =>
        new()
        {
            Version = model.Version
        };

    /// <summary>
    /// A null Sha256 is replaced by an empty string, so the DTO hash is never null.
    /// </summary>
    public static HashDto ToDto(this Hash model) =>
        new()
        {
            Sha256 = model.Sha256 ?? ""
        };

    /// <summary>
    /// Epss and each rating are mapped when present; list-like fields such as FixedVersions and
    /// Aliases are copied without mapping.
    /// </summary>
    public static SbomVulnerabilityDto ToDto(this SbomVulnerability model) =>
        new()
        {
            Id = model.Id,
            Source = model.Source,
            Severity = model.Severity,
            FixedVersions = model.FixedVersions,
            Cwes = model.Cwes,
            Epss = model.Epss?.ToDto(),
            Type = model.Type,
            Aliases = model.Aliases,
            Ratings = model.Ratings?.Select(r => r.ToDto()).ToList()
        };

    public static VulnerabilityCountsDto ToDto(this VulnerabilityCounts model) =>
        new()
        {
            Critical = model.Critical,
            High = model.High,
            Medium = model.Medium,
            Low = model.Low,
            Unknown = model.Unknown
        };

    public static DependencyDto ToDto(this Dependency model) =>
        new()
        {
            Ecosystem = model.Ecosystem,
            Group = model.Group,
            VulnerabilityCounts = model.VulnerabilityCounts?.ToDto()
        };

    /// <summary>
    /// Element mapping for the lazily projected Engines values on the root result.
    /// </summary>
    public static CoreEnginesDto ToDto(this CoreEngines model) =>
        new()
        {
            Abandoned = model.Abandoned,
            Active = model.Active,
            DefTime = model.DefTime,
            DownloadProgress = model.DownloadProgress,
            EngId = model.EngId,
            EngName = model.EngName,
            EngType = model.EngType,
            EngineVersion = model.EngineVersion,
            EngineType = model.EngineType,
            Pinned = model.Pinned,
            State = model.State,
            Type = model.Type,
            DbVer = model.DbVer
        };

    public static EpssDto ToDto(this Epss model) =>
        new()
        {
            Date = model.Date,
            Percentile = model.Percentile,
            Score = model.Score
        };

    /// <summary>
    /// The rating source is optional and reduced to its name.
    /// </summary>
    public static CveRatingDto ToDto(this CveRating model) =>
        new()
        {
            Method = model.Method,
            Score = model.Score,
            Severity = model.Severity,
            Source = model.Source?.ToDto()
        };

    public static CveRatingSourceDto ToDto(this CveRatingSource model) =>
        new()
        {
            Name = model.Name
        };

    /// <summary>
    /// Checks run in this order: null gives null, a typed DlpInfoHit is mapped, and an existing
    /// DlpInfoHitDto is returned as the same instance. Only other inputs go through JSON.
    /// </summary>
    private static DlpInfoHitDto? ConvertDlpInfoHits(object? rawHits)
    {
        if (rawHits is null)
        {
            return null;
        }

        if (rawHits is DlpInfoHit hit)
        {
            return hit.ToDto();
        }

        if (rawHits is DlpInfoHitDto dto)
        {
            return dto;
        }

        // A string is taken to be JSON text, not a display name. JsonDocument and JsonElement give
        // their raw text. Any other object is serialized with default options, so its property
        // names must serialize to the snake_case keys read below.
        var json = rawHits switch
        {
            string jsonString => jsonString,
            JsonDocument jsonDocument => jsonDocument.RootElement.GetRawText(),
            JsonElement element => element.GetRawText(),
            _ => JsonSerializer.Serialize(rawHits)
        };

        // Parse throws JsonException on malformed text. Every read from inner finishes before
        // return, while the document is still alive, and only strings and numbers are copied out,
        // so nothing refers to the disposed document.
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;

        // Only an object is accepted; an array, string, number or JSON null at the root gives
        // null.
        if (root.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        // Only the first property is used. For {"a":{"display_name":"X","hits":[]},"b":{...}}, the
        // result is built from "a" and "b" is ignored.
        var firstProperty = root.EnumerateObject().FirstOrDefault();

        // On an empty object {} FirstOrDefault yields default(JsonProperty), and this comparison
        // detects that and returns null.
        if (firstProperty.Equals(default(JsonProperty)))
        {
            return null;
        }

        // Its value must be a JSON object, because TryGetProperty on an element of another kind
        // throws InvalidOperationException.
        var inner = firstProperty.Value;

        return new DlpInfoHitDto()
        {
            DisplayName = TryGetString(inner, "display_name"),
            Hits = ExtractHitEntries(inner)
        };
    }

    /// <summary>
    /// A missing "hits" key or a non-array value gives null, while an empty array gives an empty
    /// list, so callers can tell the two apart.
    /// </summary>
    private static List<HitEntryDto>? ExtractHitEntries(JsonElement inner)
    {
        if (!inner.TryGetProperty("hits", out var hitsElement) || hitsElement.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        var hitEntries = new List<HitEntryDto>();

        // Each array item is read by property, so every item must itself be a JSON object.
        foreach (var entry in hitsElement.EnumerateArray())
        {
            hitEntries.Add(new HitEntryDto
            {
                After = TryGetString(entry, "after"),
                Before = TryGetString(entry, "before"),
                Hit = TryGetString(entry, "hit"),
                Certainty = TryGetString(entry, "certainty"),
                CertaintyScore = TryGetNullableLong(entry, "certainty_score"),
                Severity = TryGetSeverity(entry, "severity")
            });
        }

        return hitEntries;
    }

    /// <summary>
    /// Only JSON strings are returned. Numbers, booleans and JSON null give null rather than their
    /// text.
    /// </summary>
    private static string? TryGetString(JsonElement element, string propName) =>
        element.TryGetProperty(propName, out var prop) && prop.ValueKind == JsonValueKind.String
            ? prop.GetString()
            : null;

    /// <summary>
    /// A numeric value must fit in Int64 (12.5 or 1e20 give null). A string is parsed, so "42"
    /// gives 42 and "abc" gives null. A missing key or JSON null gives null.
    /// </summary>
    private static long? TryGetNullableLong(JsonElement element, string propName)
    {
        if (!element.TryGetProperty(propName, out var prop))
        {
            return null;
        }

        // TryGetInt64 fails for fractions and out-of-range values, so those fall through to the
        // final null.
        if (prop.ValueKind == JsonValueKind.Number && prop.TryGetInt64(out var numeric))
        {
            return numeric;
        }

        if (prop.ValueKind == JsonValueKind.String && long.TryParse(prop.GetString(), out var parsed))
        {
            return parsed;
        }

        return null;
    }

    /// <summary>
    /// Accepts the severity either as a number or as a member name. A missing key or any other JSON
    /// kind gives null.
    /// </summary>
    private static HitEntrySeverity? TryGetSeverity(JsonElement element, string propName)
    {
        if (!element.TryGetProperty(propName, out var prop))
        {
            return null;
        }

        // The number must equal a defined member of HitEntrySeverity, so an out-of-range number
        // such as 99 gives null instead of an undefined enum value.
        if (prop.ValueKind == JsonValueKind.Number && prop.TryGetInt32(out var numeric) && Enum.IsDefined(typeof(HitEntrySeverity), numeric))
        {
            return (HitEntrySeverity)numeric;
        }

        if (prop.ValueKind == JsonValueKind.String)
        {
            var value = prop.GetString();
            // Name matching ignores case, so "high" and "HIGH" give the same member. Enum.TryParse
            // also accepts numeric strings such as "3" and has no IsDefined check after it. Blank
            // or whitespace strings are rejected before parsing.
            if (!string.IsNullOrWhiteSpace(value) && Enum.TryParse<HitEntrySeverity>(value, ignoreCase: true, out var parsedEnum))
            {
                return parsedEnum;
            }
        }

        return null;
    }
}
