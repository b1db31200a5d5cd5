/*
 * Maps CVSS v3 metric fields from snake_case JSON onto init-only nullable strings that
 * System.Text.Json serializes. Every field, including the numeric scores, is kept as text, and a
 * key missing from the JSON leaves its property null.
 */
using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

[Serializable]
public sealed class Cvss3
{
    [JsonPropertyName("attack_complexity")]
    public string? AttackComplexity { get; init; }

    [JsonPropertyName("attack_vector")]
    public string? AttackVector { get; init; }

    [JsonPropertyName("availability_impact")]
    public string? AvailabilityImpact { get; init; }

    /// <summary>
    /// The score is a string, not a number, so comparing or sorting by it needs parsing first, and
    /// parsing has to allow for null or non-numeric text.
    /// </summary>
    [JsonPropertyName("base_score")]
    public string? BaseScore { get; init; }

    [JsonPropertyName("base_severity")]
    public string? BaseSeverity { get; init; }

    [JsonPropertyName("confidentiality_impact")]
    public string? ConfidentialityImpact { get; init; }

    [JsonPropertyName("exploitability_score")]
    public string? ExploitabilityScore { get; init; }

    [JsonPropertyName("impact_score")]
    public string? ImpactScore { get; init; }

    [JsonPropertyName("integrity_impact")]
    public string? IntegrityImpact { get; init; }

    [JsonPropertyName("privileges_required")]
    public string? PrivilegesRequired { get; init; }

    [JsonPropertyName("scope")]
    public string? Scope { get; init; }

    [JsonPropertyName("user_interaction")]
    public string? UserInteraction { get; init; }

    /// <summary>
    /// Holds the compact vector text next to the separate metric fields, and no code keeps the two
    /// in agreement.
    /// </summary>
    [JsonPropertyName("vector_string")]
    public string? VectorString { get; init; }
}
