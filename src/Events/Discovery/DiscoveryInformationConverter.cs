/*
 * Turns discovery JSON into the matching DiscoveryInformation subtype by reading the numeric
 * DiscoveryMode field instead of a type tag. Read first requires DiscoveryMode and
 * StorageProtocolType, then calls both helpers. Each helper returns nulls or defaults unless the
 * mode is its own. Read then switches on the mode to build a directory, storage or object
 * instance. Property names are matched case-sensitively against the C# property names.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Mddso.Common.Models;

namespace Mddso.Common.Events.Discovery;

/// <summary>
/// Deserialization class for Rabbit MQ
/// </summary>
public sealed class DiscoveryInformationConverter : JsonConverter<DiscoveryInformation>
{
    /// <summary>
    /// The output shape is whatever the given options produce for the runtime value, and nothing
    /// here mirrors the field checks in Read.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, DiscoveryInformation value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, options);
    }

    public override DiscoveryInformation Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {

        // Buffers the whole value so that properties can be looked up in any order.
        var element = JsonElement.ParseValue(ref reader);

        if (!element.TryGetProperty(nameof(DiscoveryInformation.DiscoveryMode), out var discoveryModeJToken))
        {
            throw new JsonException();
        }

        // The mode must be a JSON number. An explicit null throws JsonException, and a string such
        // as "Directory" makes GetInt32 throw InvalidOperationException. A number with no named
        // DiscoveryMode member still casts and falls to the default branch below.
        var discoveryMode = discoveryModeJToken.ValueKind switch
        {
            JsonValueKind.Null => throw new JsonException(nameof(discoveryModeJToken)),
            _ => (DiscoveryMode)discoveryModeJToken.GetInt32()
        };

        if (!element.TryGetProperty(nameof(DiscoveryInformation.StorageProtocolType), out var storageProtocolTypeJToken))
        {
            throw new JsonException();
        }

        var storageProtocolType = storageProtocolTypeJToken.ValueKind switch
        {
            JsonValueKind.Null => throw new JsonException(nameof(storageProtocolTypeJToken)),
            _ => (ProtocolType)storageProtocolTypeJToken.GetInt32()
        };

        // Both helpers run for every mode. For a Directory payload GetObjectInformation returns
        // (Discovery, null), and for an Object payload GetDirectoryInformation returns (null,
        // null).
        var (directoryDetails, scanExecutionId) = GetDirectoryInformation(discoveryMode, element);
        var (objectDiscoveryType, objectMetadata) = GetObjectInformation(discoveryMode, element);

        // Storage needs no extra fields, and any other mode value ends in JsonException.
        return discoveryMode switch
        {
            DiscoveryMode.Directory => new DirectoryDiscoveryInformation(directoryDetails ?? throw new DiscoveryInformationException("Null value returned in directoryDetails, by GetDirectoryInformation"), scanExecutionId ?? throw new DiscoveryInformationException("Null value returned in executionId, by GetDirectoryInformation"))
            {
                DiscoveryMode = DiscoveryMode.Directory,
                StorageProtocolType = storageProtocolType
            },

            DiscoveryMode.Storage => new StorageDiscoveryInformation
            {
                DiscoveryMode = DiscoveryMode.Storage,
                StorageProtocolType = storageProtocolType
            },

            DiscoveryMode.Object => new ObjectDiscoveryInformation(objectMetadata ?? throw new DiscoveryInformationException("Null value returned in objectMetadata, by GetObjectInformation"))
            {
                DiscoveryMode = DiscoveryMode.Object,
                ObjectDiscoveryType = objectDiscoveryType,
                StorageProtocolType = storageProtocolType
            },
            _ => throw new JsonException(),
        };
    }

    /// <summary>
    /// For Object mode, ObjectDiscoveryType and ObjectMetadata must both be present and non-null,
    /// or JsonException is thrown. Other modes skip the lookup and get Discovery with no metadata.
    /// </summary>
    private static (ObjectDiscoveryType objectDiscoveryType, string? objectMetadata) GetObjectInformation(DiscoveryMode discoveryMode, JsonElement jElement)
    {
        var objectDiscoveryType = ObjectDiscoveryType.Discovery;
        string? objectMetadata = null;

        if (discoveryMode != DiscoveryMode.Object)
        {
            return (objectDiscoveryType, objectMetadata);
        }

        if (!jElement.TryGetProperty(nameof(ObjectDiscoveryInformation.ObjectDiscoveryType), out var objectDiscoveryTypeJToken))
        {
            throw new JsonException();
        }

        objectDiscoveryType = objectDiscoveryTypeJToken.ValueKind switch
        {
            JsonValueKind.Null => throw new JsonException(nameof(objectDiscoveryTypeJToken)),
            _ => (ObjectDiscoveryType)objectDiscoveryTypeJToken.GetInt32()
        };

        if (!jElement.TryGetProperty(nameof(ObjectDiscoveryInformation.ObjectMetadata), out var objectMetadataJToken))
        {
            throw new JsonException();
        }

        objectMetadata = objectMetadataJToken.ValueKind switch
        {
            JsonValueKind.Null => throw new JsonException(nameof(objectMetadataJToken)),
            _ => objectMetadataJToken.GetString()
        };

        return (objectDiscoveryType, objectMetadata);
    }

    /// <summary>
    /// For Directory mode, DirectoryDetails and ScanExecutionId must both be present and non-null.
    /// A missing ScanExecutionId throws even when DirectoryDetails is valid.
    /// </summary>
    private static (string? directoryDetails, string? scanExecutionId) GetDirectoryInformation(DiscoveryMode discoveryMode, JsonElement jElement)
    {
        string? directoryDetails = null;
        string? scanExecutionId = null;

        if (discoveryMode != DiscoveryMode.Directory)
        {
            return (directoryDetails, scanExecutionId);
        }

        if (!jElement.TryGetProperty(nameof(DirectoryDiscoveryInformation.DirectoryDetails), out var directoryDetailsJToken))
        {
            throw new JsonException();
        }

        directoryDetails = directoryDetailsJToken.ValueKind switch
        {
            JsonValueKind.Null => throw new JsonException(nameof(directoryDetailsJToken)),
            _ => directoryDetailsJToken.GetString()
        };

        if (!jElement.TryGetProperty(nameof(DirectoryDiscoveryInformation.ScanExecutionId), out var scanExecutionIdJToken))
        {
            throw new JsonException();
        }

        scanExecutionId = scanExecutionIdJToken.ValueKind switch
        {
            JsonValueKind.Null => throw new JsonException(nameof(scanExecutionIdJToken)),
            _ => scanExecutionIdJToken.GetString()
        };

        return (directoryDetails, scanExecutionId);
    }
}
