/*
 * Identifies one package version by ecosystem, name and version.
 */
namespace Mddso.Common.Models.Packages;

/// <summary>
/// Equality compares all three strings by value.
/// </summary>
public sealed record PackageKey(string Ecosystem, string Name, string Version);
