/*
 * Handles a value stored as a JSON string that itself holds JSON. Reading parses the string's
 * content as T, and writing serializes the value and emits the result as a single string. A JSON
 * null or an empty string reads as default.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mddso.Common.Helpers;

public sealed class JsonStringConverter<T> : JsonConverter<T>
{
    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return default; // Handle null values
        }

        if (reader.TokenType != JsonTokenType.String)
        {
            throw new JsonException($"Expected a JSON string for {typeof(T).Name}, but got {reader.TokenType}.");
        }

        var stringValue = reader.GetString(); // Extract the string value
        return string.IsNullOrEmpty(stringValue)
            ? default
            : JsonSerializer.Deserialize<T>(stringValue, options); // Deserialize
    }


    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        // For example, an object {"a":1} is written as the string "{\"a\":1}".
        writer.WriteStringValue(JsonSerializer.Serialize(value, options)); // Serialize
    }
}
