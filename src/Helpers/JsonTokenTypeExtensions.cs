/*
 * Looks up a key in a map of JSON token types and returns the type's name, or null when the map is
 * null or lacks the key.
 */
using System.Text.Json;

namespace Mddso.Common.Helpers;

public static class JsonTokenTypeExtensions
{
    public static string? GetTokenTypeName(
        this IDictionary<string, JsonTokenType> dictionary,
        string key
    )
    {
        return dictionary == null
               || !dictionary.TryGetValue(key, out var jsonTokenType)
            ? null
            : jsonTokenType.ToString();
    }
}
