/*
 * Enumerates the content of a storage through a protocol-specific strategy, using credentials from
 * the account that owns the storage. The account is read through a cached provider by the storage
 * message's account id, and its credentials are deserialized for the storage's protocol type. The
 * strategy resolved for that protocol then receives the storage message, the event and those
 * credentials. A missing account or unparseable credentials each end the query with an Error
 * response and a logged message before any strategy runs.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Mappers;
using Mddso.Common.Models;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.StrategyResolvers;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Mediator.Integrations.Discovery.EnumerateStorageContent;

public class EnumerateStorageContentQueryHandler : IRequestHandler<EnumerateStorageContentQueryRequest, EnumerateStorageContentQueryResponse>
{
    /// <summary>
    /// Cached lookup of accounts; the handler reads only each account's stored credentials.
    /// </summary>
    private readonly IReadCachedProvider<AccountDto> _accountCachedProvider;
    private readonly ILogger<EnumerateStorageContentQueryHandler> _logger;
    private readonly ICredentialsDeserializer _credentialDeserializer;
    private readonly IEnumerateStorageContentStrategyResolver _enumerateStorageContentStrategyResolver;
    
    public EnumerateStorageContentQueryHandler(
        IReadCachedProvider<AccountDto> accountCachedProvider, 
        ILogger<EnumerateStorageContentQueryHandler> logger,
        ICredentialsDeserializer credentialDeserializer,
        IEnumerateStorageContentStrategyResolver enumerateStorageContentStrategyResolver)
    {
        _accountCachedProvider = accountCachedProvider;
        _logger = logger;
        _credentialDeserializer = credentialDeserializer;
        _enumerateStorageContentStrategyResolver = enumerateStorageContentStrategyResolver;
    }
    
    public async Task<EnumerateStorageContentQueryResponse> Handle(EnumerateStorageContentQueryRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var storageMessage = request.StorageMessage;
        var enumerateStorageContentEvent = request.EnumerateStorageContentEvent;
        
        var account = await _accountCachedProvider.GetById(storageMessage.AccountId, cancellationToken);
        if (account is null)
        {
            _logger.LogError("{ErrorMessage}","Cannot create a service connection without valid credentials. Please provide authentication information.");
            return new EnumerateStorageContentQueryResponse
            {
                Result = jalridex.mdcs.common.HandlerResponse.ResultType.Error,
                ResponseMessage = "Cannot create a service connection without valid credentials. Please provide authentication information."
            };
        }

        // The storage type's protocol value is cast to ProtocolType, and that one value selects
        // both the credential format and the strategy.
        var protocolType = (ProtocolType)storageMessage.StorageType.ProtocolType;
        var isSuccessfullyParsed =
            _credentialDeserializer.TryDeserializeCredentials(account.Credentials, protocolType, out var credentials);
        
        // Unlike the references handler, a parse failure here is reported as Error rather than
        // Failure.
        if (!isSuccessfullyParsed)
        {
            _logger.LogError("{ErrorMessage}","Failed to parse the provided credentials. Please verify the credentials format is correct.");
            return new EnumerateStorageContentQueryResponse
            {
                Result = jalridex.mdcs.common.HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to parse the provided credentials. Please verify the credentials format is correct."
            };
        }
        
        var strategy = _enumerateStorageContentStrategyResolver.ResolveEnumerateStorageContentStrategy(protocolType);
        // The strategy gets the storage message and event rather than the whole request, unlike
        // the references strategy, which receives the request.
        var discoveryResult = await strategy.EnumerateStorageContent(storageMessage, enumerateStorageContentEvent, credentials, cancellationToken);
        
        // On success the strategy's result type is mapped, and its message and content are passed
        // through unchanged with no default text. A null strategy result becomes Error with null
        // Content.
        return discoveryResult is not null
            ? new EnumerateStorageContentQueryResponse
            {
                Result = discoveryResult.Result.ToMdssHandlerResultType(),
                ResponseMessage = discoveryResult.ResponseMessage,
                Content = discoveryResult.Content
            }
            : new EnumerateStorageContentQueryResponse
            {
                Result = jalridex.mdcs.common.HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to enumerate storage content",
                Content = null
            };
    }
}
