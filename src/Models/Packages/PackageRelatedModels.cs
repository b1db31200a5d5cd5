/*
 * Defines a key/value label with timestamps, and a repository reference that records when it was
 * scanned along with its scan ids and StepSha256s.
 */
using System.Text.Json.Serialization;

namespace Mddso.Common.Models.Packages;

public class PackageLabel {
    [JsonPropertyName("Key")]
    public required string Key { get; set; }

    [JsonPropertyName("Value")]
    public required string Value { get; set; }

    [JsonPropertyName("ValueType")]
    public required string ValueType { get; set; }

    /// <summary>
    /// Each timestamp calls DateTime.UtcNow on its own, so the two defaults may differ by a few
    /// ticks.
    /// </summary>
    [JsonPropertyName("Created")]
    public DateTime Created { get; set; } = DateTime.UtcNow;

    [JsonPropertyName("Updated")]
    public DateTime Updated { get; set; } = DateTime.UtcNow;
}

public class RepositoryReference
{
    public required string Connection { get; init; }
    public required string Repository { get; init; }
    public required string RepositoryId { get; init; }
    public required string Reference { get; init; }
    /// <summary>
    /// Settable after creation, unlike the identifying fields above.
    /// </summary>
    public required DateTime Scanned { get; set; }
    public required List<string> ScanIds { get; set; }
    public List<string> StepSha256s { get; set; } = [];
}
