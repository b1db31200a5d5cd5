/*
 * Turns a JSON credentials string into the CredentialsMessage subtype mapped to a protocol type;
 * subclasses supply the mapping. TryDeserializeCredentials returns false with a null result in
 * several cases: blank input, an unmapped protocol, a JSON error, an unsupported serializer
 * configuration, or a value that is not a CredentialsMessage. Every failure except blank input is
 * logged.
 */
using System.Collections.Immutable;
using System.Text.Json;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Services.Interfaces.ServiceSpecific;

public abstract class CredentialsDeserializerBase : ICredentialsDeserializer
{
    /// <summary>
    /// Each protocol maps to the concrete type handed to JsonSerializer. A mapped type that does
    /// not derive from CredentialsMessage still deserializes, but the cast check below rejects it.
    /// </summary>
    protected abstract ImmutableDictionary<ProtocolType, Type> ProtocolTypeToCredentialsMessageTypeMap { get; }

    private readonly ILogger _logger;

    protected CredentialsDeserializerBase(ILogger logger)
    {
        _logger = logger;
    }

    public bool TryDeserializeCredentials(string credentials, ProtocolType protocolType,
        out CredentialsMessage? credentialsMessage)
    {
        if (string.IsNullOrWhiteSpace(credentials))
        {
            credentialsMessage = null;
            return false;
        }

        if (!ProtocolTypeToCredentialsMessageTypeMap.TryGetValue(protocolType, out var credentialsType))
        {
            _logger.LogWarning(
                "No credentials message type mapping found for protocol type {ProtocolType}",
                protocolType
            );

            credentialsMessage = null;
            return false;
        }

        try
        {
            // Property names match case-insensitively through the shared options. A JSON literal
            // null deserializes to null and falls through to the warning below, the same as an
            // object of a non-CredentialsMessage type.
            var deserializedObject =
                JsonSerializer.Deserialize(credentials, credentialsType, JsonSerializerHelper.CaseInsensitiveSerializerOptions);
            if (deserializedObject is CredentialsMessage result)
            {
                credentialsMessage = result;
                return true;
            }

            _logger.LogWarning(
                "Deserialized credentials could not be cast to {CredentialsType} for protocol type {ProtocolType}",
                credentialsType.Name,
                protocolType
            );
        }
        catch (JsonException jsonException)
        {
            _logger.LogError(
                jsonException,
                "Failed to deserialize credentials for protocol type {ProtocolType} into {CredentialsType}",
                protocolType,
                credentialsType.Name
            );

            credentialsMessage = null;
            return false;
        }
        catch (NotSupportedException notSupportedException)
        {
            _logger.LogError(
                notSupportedException,
                "Unsupported JSON configuration for protocol type {ProtocolType} and credentials type {CredentialsType}. Ensure the polymorphic type discriminator property name casing matches the JSON payload",
                protocolType,
                credentialsType.Name
            );

            credentialsMessage = null;
            return false;
        }

        // Reached only after the cast-failure warning above; exception types other than the two
        // caught ones propagate to the caller.
        credentialsMessage = null;
        return false;
    }
}
