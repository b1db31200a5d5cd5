/*
 * Chooses a default container tag from a list. Blank entries are dropped and the rest are trimmed.
 * If a literal "latest" is present, that tag wins. Otherwise the tag with the highest
 * semantic-version precedence wins, and the nested parser ignores tags it cannot read. The result
 * is null when the list is null, empty, or holds no parsable tag. The parser accepts an optional
 * leading v/V, one to three numeric core parts, an optional pre-release and build metadata.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Mddso.Common.Helpers.Containers;

public static class ContainersDefaultTagHelper
{
    public const string DefaultTag = "latest";

    public static string? GetDefaultTag(IEnumerable<string>? tags)
    {
        var allTags = tags?
            .Where(t => !string.IsNullOrWhiteSpace(t))
            .Select(t => t.Trim())
            .ToList();

        if (allTags is null || allTags.Count == 0)
        {
            return default;
        }

        // The match is ordinal and case-sensitive, so "Latest" or "LATEST" is treated as an
        // ordinary tag.
        if (allTags.Any(t => string.Equals(t, DefaultTag, StringComparison.Ordinal)))
        {
            return DefaultTag;
        }

        string? highestTag = default;
        SemVer? highestVersion = default;

        foreach (string tag in allTags)
        {
            if (!SemVer.TryParse(tag, out var parsedVersion))
            {
                continue;
            }

            // The strict greater-than keeps the first of several equal versions. For example,
            // ["1.2", "v1.2.0"] returns "1.2".
            if (highestVersion is null || parsedVersion.CompareTo(highestVersion) > 0)
            {
                highestVersion = parsedVersion;
                highestTag = tag;
            }
        }

        return highestTag;
    }

    /// <summary>
    /// Core parts missing from the tag stay 0 because the numbers array starts zeroed, so "2"
    /// parses as 2.0.0.
    /// </summary>
    private sealed class SemVer : IComparable<SemVer>
    {
        private readonly int _major;
        private readonly int _minor;
        private readonly int _patch;
        private readonly string[] _prerelease;

        private SemVer(int major, int minor, int patch, string[] prerelease)
        {
            _major = major;
            _minor = minor;
            _patch = patch;
            _prerelease = prerelease;
        }

        public static bool TryParse(string tag, [NotNullWhen(true)] out SemVer? version)
        {
            version = default;

            if (string.IsNullOrWhiteSpace(tag))
            {
                return false;
            }

            var span = tag.AsSpan().Trim();
            if (span.Length > 0 && (span[0] == 'v' || span[0] == 'V'))
            {
                span = span[1..];
            }

            if (span.IsEmpty)
            {
                return false;
            }

            // Strip build metadata (ignored for SemVer precedence).
            int plusIndex = span.IndexOf('+');
            if (plusIndex >= 0)
            {
                span = span[..plusIndex];
            }

            ReadOnlySpan<char> prereleaseSpan = default;
            // Only the first dash splits the core from the pre-release, so "1.0.0-rc-1" gives core
            // "1.0.0" and the single pre-release identifier "rc-1".
            int dashIndex = span.IndexOf('-');
            if (dashIndex >= 0)
            {
                prereleaseSpan = span[(dashIndex + 1)..];
                if (prereleaseSpan.IsEmpty)
                {
                    return false;
                }

                span = span[..dashIndex];
            }

            var numbers = new int[3];
            int count = 0;
            int start = 0;
            // Running i up to span.Length lets the last segment be handled by the same branch as
            // segments ending in a dot. Empty segments ("1..2", "1."), a fourth part, leading
            // zeros ("01"), signs or spaces, and values that overflow int all fail.
            for (int i = 0; i <= span.Length; i++)
            {
                if (i == span.Length || span[i] == '.')
                {
                    if (i == start)
                    {
                        return false;
                    }

                    if (count >= 3)
                    {
                        return false;
                    }

                    var segment = span[start..i];
                    if (segment.Length > 1 && segment[0] == '0')
                    {
                        return false;
                    }

                    if (!int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out int value))
                    {
                        return false;
                    }

                    numbers[count++] = value;
                    start = i + 1;
                }
            }

            if (count == 0)
            {
                return false;
            }

            var prereleaseIdentifiers = Array.Empty<string>();
            if (!prereleaseSpan.IsEmpty)
            {
                // Each dot-separated identifier must be non-empty and use only ASCII letters,
                // digits or '-'. For example, "rc..1" and "rc_1" are rejected.
                string[] identifiers = prereleaseSpan.ToString().Split('.');
                foreach (string identifier in identifiers)
                {
                    if (identifier.Length == 0)
                    {
                        return false;
                    }

                    foreach (char c in identifier)
                    {
                        if (!char.IsAsciiLetterOrDigit(c) && c != '-')
                        {
                            return false;
                        }
                    }
                }

                prereleaseIdentifiers = identifiers;
            }

            version = new SemVer(numbers[0], numbers[1], numbers[2], prereleaseIdentifiers);
            return true;
        }

        /// <summary>
        /// Precedence goes major, then minor, then patch, then pre-release; a null other counts as
        /// lower.
        /// </summary>
        public int CompareTo(SemVer? other)
        {
            if (other is null)
            {
                return 1;
            }

            int cmp = _major.CompareTo(other._major);
            if (cmp != 0) return cmp;

            cmp = _minor.CompareTo(other._minor);
            if (cmp != 0) return cmp;

            cmp = _patch.CompareTo(other._patch);
            if (cmp != 0) return cmp;

            bool thisHasPre = _prerelease.Length > 0;
            bool otherHasPre = other._prerelease.Length > 0;

            if (thisHasPre != otherHasPre)
            {
                // A release outranks any pre-release of the same core.
                return thisHasPre ? -1 : 1;
            }

            if (!thisHasPre)
            {
                return 0;
            }

            // When all shared identifiers are equal, the longer list ranks higher. For example,
            // 1.0.0-alpha < 1.0.0-alpha.1.
            int minLength = Math.Min(_prerelease.Length, other._prerelease.Length);
            for (int i = 0; i < minLength; i++)
            {
                cmp = ComparePrereleaseId(_prerelease[i], other._prerelease[i]);
                if (cmp != 0)
                {
                    return cmp;
                }
            }

            return _prerelease.Length.CompareTo(other._prerelease.Length);
        }

        private static int ComparePrereleaseId(string a, string b)
        {
            // Two numeric identifiers compare by value, so "2" < "10". Digit strings too large for
            // int count as alphanumeric here.
            bool aNumeric = int.TryParse(a, NumberStyles.None, CultureInfo.InvariantCulture, out int aValue);
            bool bNumeric = int.TryParse(b, NumberStyles.None, CultureInfo.InvariantCulture, out int bValue);

            if (aNumeric && bNumeric)
            {
                return aValue.CompareTo(bValue);
            }

            // Numeric identifiers have lower precedence than alphanumeric ones.
            if (aNumeric)
            {
                return -1;
            }

            if (bNumeric)
            {
                return 1;
            }

            // An ordinal compare puts uppercase before lowercase, so "Beta" < "alpha".
            return string.CompareOrdinal(a, b);
        }
    }
}
