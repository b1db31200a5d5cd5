/*
 * Maps one vulnerability entry to JSON with lower-case snake_case names; Id, Severity and Source
 * must be set at creation, while the fixed version, cwes, aliases, Epss and ratings may be absent
 * and stay null.
 */
using jalridex.mdss.core.infrastructure;
using System.Text.Json.Serialization;

namespace Mddso.Common.Models.Packages;

public sealed class Cve
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }
    [JsonPropertyName("fixed_version")]
    public string? FixedVersion { get; init; }
    [JsonPropertyName("severity")]
    public required Severity Severity { get; init; }
    [JsonPropertyName("source")]
    public required string Source { get; init; }
    [JsonPropertyName("cwes")]
    public IEnumerable<string>?  Cwes { get; init; }
    [JsonPropertyName("aliases")]
    public IList<string>? Aliases { get; init; }
    [JsonPropertyName("epss")]
    public Epss? Epss { get; init; }
    [JsonPropertyName("ratings")]
    public IList<CveRating>? Ratings { get; init; }
}
