using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

/// <summary>
/// The four required identity fields must be present when the object is built in code; the counts
/// are init-only but the vulnerability list can be replaced later.
/// </summary>
[Serializable]
public sealed class Dependency
{
    [JsonPropertyName("uid")]
    public string? Uid { get; init; }

    /// <summary>
    /// Ecosystem of the dependency, e.g. 'nuget'.
    /// </summary>
    [JsonPropertyName("ecosystem")]
    public required string Ecosystem { get; init; }

    /// <summary>
    /// Group of the dependency.
    /// </summary>
    [JsonPropertyName("group")]
    public required string Group { get; init; }

    /// <summary>
    /// Name of the package.
    /// </summary>
    [JsonPropertyName("package_name")]
    public required string PackageName { get; init; }

    /// <summary>
    /// Version of the package.
    /// </summary>
    [JsonPropertyName("package_version")]
    public required string PackageVersion { get; init; }

    /// <summary>
    /// Vulnerabilities of the dependency.
    /// </summary>
    [JsonPropertyName("vulnerabilities")]
    public IList<SbomVulnerability>? Vulnerabilities { get; set; }

    /// <summary>
    /// Counts of dependency vulnerabilities.
    /// </summary>
    [JsonPropertyName("vulnerability_counts")]
    public VulnerabilityCounts? VulnerabilityCounts { get; init; }
}
