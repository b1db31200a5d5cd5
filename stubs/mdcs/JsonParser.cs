// Stand-in for the maker's mdcs.common package: System.Text.Json (de)serialisation of one type; blank text reads as null.
using System.Text.Json;

namespace jalridex.mdcs.common;

public static class JsonParser<T>
{
    public static string Serialize(T value, JsonSerializerOptions? options = null) => JsonSerializer.Serialize(value, options);

    public static JsonElement SerializeToElement(T value, JsonSerializerOptions? options = null) =>
        JsonSerializer.SerializeToElement(value, options);

    public static T? Deserialize(string? json, JsonSerializerOptions? options = null) =>
        string.IsNullOrWhiteSpace(json) ? default : JsonSerializer.Deserialize<T>(json, options);

    public static T? Deserialize(JsonElement element, JsonSerializerOptions? options = null) => element.Deserialize<T>(options);
}
