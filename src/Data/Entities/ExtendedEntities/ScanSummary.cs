using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// Extended entity for scan summary that adds strongly-typed license collections.
/// </summary>
public sealed record ScanSummary
{
    /// <summary>
    /// Cached on first read of the matching property; a `with` copy also copies these fields, so
    /// setting a JSON column clears its cache and a copy that changes the JSON parses it anew.
    /// </summary>
    private IReadOnlyList<Mddso.Common.Models.LicenseInfo>? _allowedLicenses;
    private IReadOnlyList<Mddso.Common.Models.LicenseInfo>? _blockedLicenses;

    /// <summary>Total number of files scanned</summary>
    public required int TotalFiles { get; init; }

    /// <summary>Number of files with malware detected</summary>
    public required int MalwareFiles { get; init; }

    /// <summary>Number of files with secrets/sensitive data</summary>
    public required int SecretFiles { get; init; }

    /// <summary>Number of files blocked by policy</summary>
    public required int BlockedFiles { get; init; }

    /// <summary>Critical severity count</summary>
    public required int Critical { get; init; }

    /// <summary>High severity count</summary>
    public required int High { get; init; }

    /// <summary>Medium severity count</summary>
    public required int Medium { get; init; }

    /// <summary>Low severity count</summary>
    public required int Low { get; init; }

    /// <summary>Unknown severity count</summary>
    public required int Unknown { get; init; }

    /// <summary>Total number of packages inventoried</summary>
    public required int TotalPackages { get; init; }

    /// <summary>Number of vulnerable packages</summary>
    public required int VulnerablePackages { get; init; }

    /// <summary>JSON serialized array of allowed licenses</summary>
    public required string? AllowedLicensesJson { get; init { field = value; _allowedLicenses = null; } }

    /// <summary>JSON serialized array of blocked licenses</summary>
    public required string? BlockedLicensesJson { get; init { field = value; _blockedLicenses = null; } }

    /// <summary>Allowed licenses (parsed from JSON)</summary>
    [NotMapped]
    public IReadOnlyList<Mddso.Common.Models.LicenseInfo> AllowedLicenses
    {
        get
        {
            // Null means not yet parsed; once set, the JSON is never read again for this instance.
            if (_allowedLicenses == null)
            {
                // Null or empty JSON and the literal "null" all give an empty list. Malformed JSON
                // throws and leaves the cache null, so every later read throws again.
                _allowedLicenses = string.IsNullOrEmpty(AllowedLicensesJson)
                    ? []
                    : JsonSerializer.Deserialize<List<Mddso.Common.Models.LicenseInfo>>(AllowedLicensesJson) ?? [];
            }
            return _allowedLicenses;
        }
    }

    /// <summary>Blocked licenses (parsed from JSON)</summary>
    [NotMapped]
    public IReadOnlyList<Mddso.Common.Models.LicenseInfo> BlockedLicenses
    {
        get
        {
            // Same caching rule as AllowedLicenses, using the blocked-licence JSON.
            if (_blockedLicenses == null)
            {
                _blockedLicenses = string.IsNullOrEmpty(BlockedLicensesJson)
                    ? []
                    : JsonSerializer.Deserialize<List<Mddso.Common.Models.LicenseInfo>>(BlockedLicensesJson) ?? [];
            }
            return _blockedLicenses;
        }
    }
}
