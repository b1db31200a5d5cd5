/*
 * Groups three optional string lists, permissions, conditions and limitations, under lower-case
 * JSON names; each stays null when absent.
 */
using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

[Serializable]
public sealed class UsageRestriction
{
    [JsonPropertyName("permissions")]
    public IEnumerable<string>? Permissions { get; init; }
    [JsonPropertyName("conditions")]
    public IEnumerable<string>? Conditions { get; init; }
    [JsonPropertyName("limitations")]
    public IEnumerable<string>? Limitations { get; init; }
}
