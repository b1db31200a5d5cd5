/*
 * Builds a discovery storage message in three steps: it deserializes the storage JSON
 * case-insensitively, fetches the referenced account through a cached provider, and parses that
 * account's credentials for the requested protocol. Subclasses then turn the three results into
 * the concrete message. Null storage JSON, a missing account or unparseable credentials yield null
 * instead of an exception. DeserializeStorageContent instead catches any deserialization error and
 * returns its message through an out parameter.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Mediator;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.ServiceSpecific;

namespace Mddso.Common.Helpers;

public abstract class DiscoveryHelperBase : IDiscoveryHelper
{
    private readonly IReadCachedProvider<AccountDto> _accountCachedProvider;
    private readonly ICredentialsDeserializer _credentialsDeserializer;
    private readonly ILogger<DiscoveryHelperBase> _logger;

    protected DiscoveryHelperBase(
        IReadCachedProvider<AccountDto> accountCachedProvider,
        ICredentialsDeserializer credentialsDeserializer,
        ILogger<DiscoveryHelperBase> logger)
    {
        _accountCachedProvider = accountCachedProvider;
        _credentialsDeserializer = credentialsDeserializer;
        _logger = logger;
    }


    public async Task<DiscoveryStorageMessage?> GetStorageMessage(string storageMetadata,
        ProtocolType protocolType,
        CancellationToken cancellationToken)
    {
        // JsonSerializer.Deserialize throws on malformed JSON and that exception is not caught
        // here. It returns null only when the JSON text is the literal null.
        var genericStorage = JsonSerializer.Deserialize<GenericStorage>(storageMetadata, JsonSerializerHelper.CaseInsensitiveSerializerOptions);

        if (genericStorage is null)
        {
            return null;
        }

        var accountResult = await _accountCachedProvider.GetById(genericStorage.AccountId, cancellationToken);
        
        if (accountResult is null)
        {
            _logger.LogError("{ErrorMessage}","Cannot create a service connection without valid credentials. Please provide authentication information.");
            return null;
        }

        var credentials = accountResult.Credentials;
        
        // The credentials come from the cached account record, not from the storage JSON. The
        // protocol type chooses how they are parsed.
        if (!_credentialsDeserializer.TryDeserializeCredentials(credentials, protocolType, out var credentialsMessage))
        {
            _logger.LogError("{ErrorMessage}","Failed to parse the provided credentials. Please verify the credentials format is correct.");
            return null;
        }

        return CreateDiscoveryStorageMessage(genericStorage, protocolType, credentialsMessage);
    }

    /// <summary>
    /// Subclasses build the concrete message. It is called only after storage, account and
    /// credentials have all been obtained, so none of its arguments is null.
    /// </summary>
    protected abstract DiscoveryStorageMessage CreateDiscoveryStorageMessage(
        GenericStorage storage,
        ProtocolType protocolType,
        CredentialsMessage credentials);

    /// <summary>
    /// Unlike GetStorageMessage, this uses default case-sensitive options and catches every
    /// exception. A null result with a null errorMessage means the content was the JSON literal
    /// null.
    /// </summary>
    public StorageMessage? DeserializeStorageContent(EnumerateStorageContentEvent enumerateStorageContentEvent, out string? errorMessage)
    {
        StorageMessage? storageMessage = null;
        errorMessage = null;
        try
        {
            storageMessage = JsonSerializer.Deserialize<StorageMessage>(enumerateStorageContentEvent.Content);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Deserialization of storage message using protocol type: {Protocol} failed with error: {ErrorMessage}", enumerateStorageContentEvent.ProtocolType, e.Message);
            errorMessage = e.Message;
        }

        return storageMessage;
    }
}
