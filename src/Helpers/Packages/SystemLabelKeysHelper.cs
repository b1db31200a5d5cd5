using System;
using System.Collections.Generic;
using System.Linq;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Helpers.Packages;

/// <summary>
/// Helper class for managing system-defined label keys
/// </summary>
public static class SystemLabelKeysHelper
{
    /// <summary>
    /// Set of system-defined label key IDs that are hardcoded in the system
    /// </summary>
    private static readonly HashSet<string> SystemDefinedKeyIds = new(StringComparer.OrdinalIgnoreCase)
    {
        "Maintainer",
        "End of Life"
    };

    /// <summary>
    /// Checks if the given key ID is a system-defined label key
    /// </summary>
    /// <param name="keyName">The label key name to check</param>
    /// <returns>True if the key is system-defined, false otherwise</returns>
    public static bool IsSystemDefinedKey(string keyName)
    {
        // Matching ignores case because the set uses an ordinal case-insensitive comparer, so
        // "maintainer" and "MAINTAINER" both count as system-defined.
        return SystemDefinedKeyIds.Contains(keyName);
    }

    /// <summary>
    /// Gets all system-defined key IDs
    /// </summary>
    /// <returns>Collection of system-defined key IDs</returns>
    public static IReadOnlyList<string> GetSystemDefinedKeyIds()
    {
        // Each call builds a new read-only list from the set, so callers cannot change the shared
        // set. Item order follows hash set enumeration and is not fixed by this code.
        return SystemDefinedKeyIds.ToList().AsReadOnly();
    }

    /// <summary>
    /// Throws when an update would rename a system-defined key or change its value type
    /// </summary>
    /// <param name="existing">The stored key</param>
    /// <param name="updated">The key as the caller wants it stored</param>
    public static void ValidateSystemKeyUpdate(GlobalLabelKey existing, GlobalLabelKey updated)
    {
        if (IsSystemDefinedKey(existing.Name)
            && (!string.Equals(existing.Name, updated.Name, StringComparison.Ordinal)
                || !string.Equals(existing.ValueType, updated.ValueType, StringComparison.Ordinal)))
        {
            throw new InvalidOperationException($"System label key {existing.Name} cannot be renamed or change its value type.");
        }
    }
}
