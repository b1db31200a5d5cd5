/*
 * Answers storage RPC events from the event bus for each protocol that the capability resolver
 * reports, and OnStarted must run first to subscribe the handlers. The create and edit handlers
 * fetch the account from the cache and copy its credentials into the storage information. They
 * then deserialize those credentials for the event's protocol, send a command through MediatR and
 * map the command result back into the RPC reply. Create first checks the account ID and retries
 * the lookup, while edit does a single lookup. Test-connection resolves a per-protocol strategy
 * instead of using MediatR, and the three remaining handlers answer with fixed successful replies.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using Mddso.Common.Constants;
using Mddso.Common.Events;
using Mddso.Common.Events.Connections;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Events.Storages.StoragePartition;
using Mddso.Common.Models;
using Mddso.Common.Mediator.Integrations.Storage.CreateStorage;
using Mddso.Common.Mediator.Integrations.Storage.EditConnection;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Mddso.Common.Services.Interfaces.StrategyResolvers;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Polly;

namespace Mddso.Common.Services.Classes;

public sealed class StorageService(
    IStorageEventBusService eventBusService,
    IServiceCapabilityResolver capabilityResolver,
    IReadCachedProvider<AccountDto> accountCachedProvider,
    ITestConnectionStrategyResolver testStrategyResolver,
    ICredentialsDeserializer credentialsDeserializer,
    IMediator mediator,
    ILogger<StorageService> logger) : IStoragesService, IEventBusHostedService
{
    private IStorageEventBusService _eventBusService = eventBusService;
    private IServiceCapabilityResolver _capabilityResolver = capabilityResolver;
    private IReadCachedProvider<AccountDto> _accountCachedProvider = accountCachedProvider;
    private ITestConnectionStrategyResolver _testStrategyResolver = testStrategyResolver;
    private ICredentialsDeserializer _credentialsDeserializer = credentialsDeserializer;
    private IMediator _mediator = mediator;
    private ILogger<StorageService> _logger = logger;

    /// <summary>
    /// Cancellation is checked once up front; after that the token is only passed on to each
    /// subscribe call.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Protocols are subscribed one after another, so an empty list leaves no handlers
        // registered. A throw stops the loop with the earlier protocols already subscribed.
        var supportedProtocols = _capabilityResolver.GetSupportedProtocolTypes();
        foreach (var protocolType in supportedProtocols)
            await SubscribeToStorageServiceEvents(protocolType, cancellationToken);
    }

    /// <summary>
    /// Registers the six handlers for one protocol in a fixed order; if one subscription throws,
    /// the handlers after it are not registered for that protocol.
    /// </summary>
    private async Task SubscribeToStorageServiceEvents(ProtocolType protocolType, CancellationToken cancellationToken)
    {
        await _eventBusService.SubscribeToCreateStorageRpcEvent(CreateStorageEventHandler, protocolType, cancellationToken);
        await _eventBusService.SubscribeToEditStorageRpcEvent(EditStorageEventHandler, protocolType, cancellationToken);
        await _eventBusService.SubscribeToUpdateOtherStoragesEvent(UpdateOtherStoragesEventHandler, protocolType, cancellationToken);
        await _eventBusService.SubscribeToValidateCredentialsRpcEvent(ValidateCredentialsEventHandler, protocolType, cancellationToken);
        await _eventBusService.SubscribeToValidateStoragePartitionRpcEvent(ValidateStoragePartitionEventHandler, protocolType, cancellationToken);
        await _eventBusService.SubscribeToTestConnectionRpcEvent(TestConnectionEventHandler, protocolType, cancellationToken);
    }

    /// <summary>
    /// Checks the account ID, fetches the account with retries, swaps in its credentials,
    /// deserializes them and sends CreateStorageCommandRequest; each failed check returns a Failure
    /// reply rather than throwing.
    /// </summary>
    private async Task<CreateStorageRpcResponse> CreateStorageEventHandler(
        CreateStorageEvent createStorageRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _logger.LogInformation("Received {EventName} with ID: {EventId}", nameof(CreateStorageEvent), createStorageRpcEvent.Id);

        // A null StorageInformation or a blank AccountId fails before any lookup; this check is
        // also what makes the null-forgiving StorageInformation accesses below hold.
        var mandatoryAccountExists = createStorageRpcEvent.StorageInformation is not null
                                     && !string.IsNullOrWhiteSpace(createStorageRpcEvent.StorageInformation.AccountId);

        if (!mandatoryAccountExists)
        {
            const string invalidAccountIdMessage =
                "Cannot create a connection without a valid account ID. Please ensure your credentials include an account ID.";
            _logger.LogError("{ErrorMessage}", invalidAccountIdMessage);

            return new CreateStorageRpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = invalidAccountIdMessage,
            };
        }

        /*
         * Retries are in place to correlate the microservice starts up time with the time it takes for the Storage Management Service
         * to save the discovery configurations.
         */
        var account = await Policy<AccountDto?>
            .HandleResult(accountDto => accountDto is null)
            .Or<Exception>()
            .WaitAndRetryAsync(DefaultValues.AccountFetchRetryLimit,
                attempt =>
                {
                    // The wait grows linearly, not exponentially: attempt n waits 5n seconds, so
                    // with a retry limit of 3 the waits are 5, 10 and 15 seconds, 30 seconds in
                    // all.
                    return TimeSpan.FromSeconds(5 * attempt);
                },
                (result, timespan, attempt, _) =>
                {
                    // Runs before each wait, whether the lookup returned null or threw, and logs
                    // the event ID. If the last attempt still throws, that exception propagates
                    // out of the handler.
                    _logger.LogWarning("Account not found for Service with ID: {StorageId}, retry {Attempt} in {Duration}s",
                        createStorageRpcEvent.Id, attempt, timespan.TotalSeconds);
                }).ExecuteAsync(() => _accountCachedProvider.GetById(
                    createStorageRpcEvent.StorageInformation!.AccountId,
                    cancellationToken));

        // Null here means every attempt returned null.
        if (account is null)
        {
            const string cannotCreateConnectionMessage =
                "Cannot create a service connection without valid credentials. Please provide authentication information.";
            _logger.LogError("{ErrorMessage}", cannotCreateConnectionMessage);

            return new CreateStorageRpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = cannotCreateConnectionMessage,
            };
        }

        var protocolType = createStorageRpcEvent.ProtocolType;
        // Replaces any credentials the event carried with the account's, in place on the event, so
        // the command below carries the stored account credentials.
        createStorageRpcEvent.StorageInformation!.Credentials = account.Credentials;
        // Parsing depends on the protocol; a false return and a null output both give the same
        // generic authentication failure, with nothing logged.
        var success = _credentialsDeserializer.TryDeserializeCredentials(
            createStorageRpcEvent.StorageInformation.Credentials,
            protocolType,
            out var credentialsMessage);

        if (!success || credentialsMessage is null)
        {
            return new CreateStorageRpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = $"Authentication failed. Please verify your credentials are correct.",
            };
        }

        // The event's SameAccountStorages are passed to the command as SameVendorTypeStorages.
        var createStorageRequest = new CreateStorageCommandRequest
        {
            SameVendorTypeStorages = createStorageRpcEvent.SameAccountStorages,
            StorageInformation = createStorageRpcEvent.StorageInformation,
            Credentials = credentialsMessage,
        };

        var createStorageResult = await _mediator.Send(createStorageRequest, cancellationToken);

        // Result, key and message pass through unchanged; no storage is returned on any
        // non-success result.
        if (createStorageResult.Result != RpcResponse.ResultType.Success)
        {
            return new CreateStorageRpcResponse
            {
                Result = createStorageResult.Result,
                ResponseKey = createStorageResult.ResponseKey,
                ResponseMessage = createStorageResult.ResponseMessage,
            };
        }

        // On success only the result and the storage are set; ResponseKey and ResponseMessage keep
        // their defaults.
        return new CreateStorageRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            StorageMessage = createStorageResult.StorageMessage,
        };
    }

    /// <summary>
    /// Follows the same flow as creation with two differences: there is no account ID check, and
    /// the account is fetched once with no retry, so a cache miss fails at once.
    /// </summary>
    private async Task<EditStorageRpcResponse> EditStorageEventHandler(
        EditStorageEvent editStorageRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _logger.LogInformation("Received {EventName} with ID: {EventId}", nameof(EditStorageEvent), editStorageRpcEvent.Id);

        var account = await _accountCachedProvider.GetById(
            editStorageRpcEvent.StorageInformation.AccountId, cancellationToken);

        if (account is null)
        {
            // Unlike creation, this logs the existing storage's ID and the account ID instead of
            // the event ID.
            _logger.LogError("Could not retrieve service credentials for service with ID: {StorageId} and AccountId: {AccountId}",
                editStorageRpcEvent.Storage.Id, editStorageRpcEvent.StorageInformation.AccountId);
            const string cannotCreateConnectionMessage =
                "Cannot create a service connection without valid credentials. Please provide authentication information.";

            return new EditStorageRpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = cannotCreateConnectionMessage,
            };
        }

        // Mutates the event so that the command's StorageInformation carries the account
        // credentials; the next call parses the same value straight from the account.
        editStorageRpcEvent.StorageInformation.Credentials = account.Credentials;
        var protocolType = editStorageRpcEvent.ProtocolType;

        var success = _credentialsDeserializer.TryDeserializeCredentials(account.Credentials,
            protocolType, out var credentialsMessage);

        if (!success || credentialsMessage is null)
        {
            return new EditStorageRpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = $"Authentication failed. Please verify your credentials are correct.",
            };
        }

        // ExistingStorages is passed as SameVendorTypeStorages, and StorageId is taken from the
        // event's Storage.
        var editStorageRequest = new EditStorageCommandRequest
        {
            SameVendorTypeStorages = editStorageRpcEvent.ExistingStorages,
            StorageInformation = editStorageRpcEvent.StorageInformation,
            StorageId = editStorageRpcEvent.Storage.Id,
            Credentials = credentialsMessage,
        };

        var editStorageResult = await _mediator.Send(editStorageRequest, cancellationToken);

        // Failures pass result, key and message through, and UpdatedStorage stays null.
        if (editStorageResult.Result != RpcResponse.ResultType.Success)
        {
            return new EditStorageRpcResponse
            {
                ResponseMessage = editStorageResult.ResponseMessage,
                Result = editStorageResult.Result,
                ResponseKey = editStorageResult.ResponseKey,
            };
        }

        return new EditStorageRpcResponse
        {
            UpdatedStorage = editStorageResult.StorageMessage,
            Result = RpcResponse.ResultType.Success,
        };
    }

    /// <summary>
    /// The event's credentials are echoed back with Success whatever they hold; no check runs here.
    /// </summary>
    private static Task<ValidateCredentialsRpcResponse> ValidateCredentialsEventHandler(
        ValidateCredentialsEvent validateCredentialsEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        return Task.FromResult(new ValidateCredentialsRpcResponse
        {
            Credentials = validateCredentialsEvent.Credentials,
            Result = RpcResponse.ResultType.Success,
        });
    }

    // ReSharper disable once UnusedParameter.Local
    private static Task<ValidateStoragePartitionRpcResponse> ValidateStoragePartitionEventHandler(
        ValidateStoragePartitionEvent validateStoragePartitionEvent, CancellationToken cancellationToken)
    {
        // Every partition is reported valid; apart from the cancellation check, the event is
        // ignored.
        cancellationToken.ThrowIfCancellationRequested();

        return Task.FromResult(new ValidateStoragePartitionRpcResponse
        {
            IsValid = true,
            Result = RpcResponse.ResultType.Success,
        });
    }

    // ReSharper disable once UnusedParameter.Local
    private static Task<UpdateOtherStoragesRpcResponse> UpdateOtherStoragesEventHandler(
        UpdateOtherStoragesEvent updateOtherStoragesEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A fresh reply carries the class defaults: ShouldNotPerformUpdate is true and the three
        // check flags are false.
        return Task.FromResult(new UpdateOtherStoragesRpcResponse() { });
    }

    /// <summary>
    /// Hands the event's service and the deserialized credentials to the protocol's strategy; no
    /// account lookup and no MediatR call is involved.
    /// </summary>
    private async Task<TestConnectionEventRpcResponse> TestConnectionEventHandler(
        TestConnectionEvent testConnectionEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The strategy is resolved before the credentials are parsed, so resolution also runs for
        // requests that then fail authentication.
        var strategy = _testStrategyResolver.ResolveTestConnectionStrategy(testConnectionEvent.ProtocolType);

        var success = _credentialsDeserializer.TryDeserializeCredentials(testConnectionEvent.Credentials,
            testConnectionEvent.ProtocolType, out var credentialsMessage);

        if (!success || credentialsMessage is null)
        {
            return new TestConnectionEventRpcResponse()
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = $"Authentication failed. Please verify your credentials are correct."
            };
        }

        var testConnectionCommandRequest = new TestConnectionCommandRequest()
        {
            Service = testConnectionEvent.Service,
            Credentials = credentialsMessage
        };

        var testConnectionCommandResponse = await strategy.TestConnection(testConnectionCommandRequest, cancellationToken);

        // Only the result, key and message are copied from the strategy's response.
        return new TestConnectionEventRpcResponse
        {
            Result = testConnectionCommandResponse.Result,
            ResponseKey = testConnectionCommandResponse.ResponseKey,
            ResponseMessage = testConnectionCommandResponse.ResponseMessage
        };
    }
}
