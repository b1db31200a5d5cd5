/*
 * Models how blocked files are handled: a shared Strict definition carrying no settings, or a
 * Configurable one carrying flags for which content categories to block.
 */
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Models;

public sealed record BlockedFileDefinition
{
    public static BlockedFileDefinition Strict { get; } = new()
    {
        Mode = "Strict",
        Configuration = null
    };

    public required string Mode { get; init; }
    public ConfigurableBlockedFileSettings? Configuration { get; init; }

    /// <summary>
    /// Pairs the Configurable mode string with the given settings.
    /// </summary>
    public static BlockedFileDefinition CreateConfigurable(ConfigurableBlockedFileSettings settings) => new()
    {
        Mode = "Configurable",
        Configuration = settings
    };
}

public sealed record ConfigurableBlockedFileSettings
{
    public bool BlockMaliciousContent { get; init; }
    public bool BlockSensitiveData { get; init; }
    public bool BlockVulnerabilities { get; init; }
    /// <summary>
    /// Defaults to an empty list, not null, when left unset.
    /// </summary>
    public IReadOnlyList<string> VulnerabilitySeverities { get; init; } = Array.Empty<string>();
}
