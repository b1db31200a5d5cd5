/*
 * Holds shared serializer options and two conversions that throw instead of returning null. One
 * deep-copies an object by round-tripping it through JSON. The other turns a JSON node into a
 * typed object, matching property names case-insensitively and reading enums from strings.
 */
using jalridex.mdcs.common;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Mddso.Common.Helpers;

public static class JsonSerializerHelper
{
    /// <summary>
    /// AllowOutOfOrderMetadataProperties lets polymorphic type metadata such as $type appear after
    /// other properties when reading.
    /// </summary>
    public static readonly JsonSerializerOptions CaseInsensitiveSerializerOptions = new()
    {
        Converters = { new JsonStringEnumConverter() },
        PropertyNameCaseInsensitive = true,
        AllowOutOfOrderMetadataProperties = true
    };

    public static T RedoObject<T>(T? item)
    {
        if (item == null)
        {
            throw new SerializationException(
                "Input parameter null in RedoObject function call in JsonSerializerHelper !");
        }

        var redoObject = JsonParser<T>.Deserialize(JsonParser<T>.Serialize(item));

        return redoObject ?? throw new SerializationException("Unexpected empty object after deserialization");
    }


    public static T DeserializeCredentials<T>(JsonNode storageCredentials)
    {
        var credentialObject = (T?)JsonSerializer.Deserialize(
            storageCredentials, typeof(T),
            CaseInsensitiveSerializerOptions
        );
        
        if (credentialObject == null)
        {
            throw new InvalidOperationException("Deserialization resulted in a null object!");
        }

        return credentialObject;
    }
}
