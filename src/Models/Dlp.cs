/*
 * Maps data-loss-prevention results from JSON. DlpInfo carries a verdict, per-category counts and
 * a string-keyed map of DlpInfoHit groups. Each group gives a display name for a list of HitEntry
 * matches. Each match records the matched text, its surrounding text, its certainty, severity,
 * location and redaction state. Most match fields are init-only, but line, column and redaction
 * status have setters so they can be filled in after deserialization.
 */
using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

[Serializable]
public sealed class DlpInfo
{
    /// <summary>
    /// Each key maps to one group of matches. A null map and an empty map are both possible and are
    /// not the same value.
    /// </summary>
    [JsonPropertyName("hits")]
    public Dictionary<string, DlpInfoHit>? Hits { get; set; }

    [JsonPropertyName("verdict")]
    public long? Verdict { get; set; }

    [JsonPropertyName("category_counts")]
    public DlpCategoryCounts? CategoryCounts { get; set; }
}

[Serializable]
public sealed class DlpCategoryCounts
{
    /// <summary>
    /// The counts are non-nullable ints, so a category missing from the JSON reads as 0, the same
    /// as a real zero.
    /// </summary>
    [JsonPropertyName("credit_cards")]
    public int CreditCards { get; set; }

    [JsonPropertyName("social_security_numbers")]
    public int SocialSecurityNumbers { get; set; }

    [JsonPropertyName("government_ids")]
    public int GovernmentIds { get; set; }

    [JsonPropertyName("ipv4_addresses")]
    public int Ipv4Addresses { get; set; }

    [JsonPropertyName("cidr")]
    public int Cidr { get; set; }

    [JsonPropertyName("adult_content")]
    public int AdultContent { get; set; }

    [JsonPropertyName("personal_identity_documents")]
    public int PersonalIdentityDocuments { get; set; }

    [JsonPropertyName("secrets_in_text_files")]
    public int SecretsInTextFiles { get; set; }

    [JsonPropertyName("custom_regular_expressions")]
    public int CustomRegularExpressions { get; set; }
}

[Serializable]
public sealed class DlpInfoHit
{
    [JsonPropertyName("display_name")]
    public string? DisplayName { get; init; }

    [JsonPropertyName("hits")]
    public List<HitEntry>? Hits { get; init; }
}

[Serializable]
public sealed class HitEntry
{
    /// <summary>
    /// After and Before hold the text on either side of Hit, so the match can be shown in context.
    /// </summary>
    [JsonPropertyName("after")]
    public string? After { get; init; }

    [JsonPropertyName("before")]
    public string? Before { get; init; }

    [JsonPropertyName("hit")]
    public string? Hit { get; init; }

    [JsonPropertyName("certainty")]
    public string? Certainty { get; init; }

    [JsonPropertyName("certainty_score")]
    public long? CertaintyScore { get; init; }

    [JsonPropertyName("severity")]
    public HitEntrySeverity? Severity { get; init; }

    [JsonPropertyName("location")]
    public string? Location { get; init; }

    /// <summary>
    /// Line and Column can be set after construction, unlike the init-only fields above, so code
    /// can fill them in once the match's position is worked out.
    /// </summary>
    [JsonPropertyName("line")]
    public int? Line { get; set; }

    [JsonPropertyName("column")]
    public int? Column { get; set; }

    // Represent redaction flag and an additional status
    [JsonPropertyName("tryRedact")]
    public bool? TryRedact { get; init; }

    /// <summary>
    /// RedactionStatus has a setter while TryRedact is init-only, so the redaction outcome can be
    /// recorded on an entry that already exists.
    /// </summary>
    [JsonPropertyName("redactionStatus")]
    public RedactionStatus? RedactionStatus { get; set; }
}
