using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

/// <summary>
/// A remediation a workflow triggers. Stored as jsonb, so the concrete kind travels in a "$type"
/// discriminator.
/// </summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(JiraRemediation), "jira")]
[JsonDerivedType(typeof(TeamsRemediation), "teams")]
public abstract class Remediation
{
    public bool IsEnabled { get; set; }
}

public sealed class JiraRemediation : Remediation
{
    public string JiraId { get; set; } = string.Empty;
}

public sealed class TeamsRemediation : Remediation
{
    public string TeamsId { get; set; } = string.Empty;
}

/// <summary>
/// The remediations a workflow applies to scanned files; the default applies none.
/// </summary>
public sealed class FileRemediations
{
    public static FileRemediations Default => new();
}

/// <summary>
/// Per-category breakdown of a scan's risk score, stored as jsonb.
/// </summary>
public sealed class RiskBreakdown;
