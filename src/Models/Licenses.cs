using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

/// <summary>
/// The licence policy of a package: which of its licences are allowed and which are blocked.
/// </summary>
public sealed class Licenses
{
    [JsonPropertyName("allowed")]
    public List<LicenseInfo>? Allowed { get; set; }

    [JsonPropertyName("blocked")]
    public List<LicenseInfo>? Blocked { get; set; }
}

public sealed class LicenseInfo
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("url")]
    public string? Url { get; set; }

    [JsonPropertyName("category")]
    public string? Category { get; set; }

    [JsonPropertyName("usage_restriction")]
    public UsageRestriction? UsageRestriction { get; set; }
}

public sealed class Hash
{
    [JsonPropertyName("sha256")]
    public string? Sha256 { get; set; }

    [JsonPropertyName("file_name")]
    public string FileName { get; set; } = string.Empty;
}
