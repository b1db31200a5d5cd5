using Mddso.Common.Classes;
using Mddso.Common.Constants;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Events.Interfaces;
using Mddso.Common.Events.Storages.StoragePartition;
using Mddso.Common.Exceptions;
using Mddso.Common.Extensions;
using Mddso.Common.Helpers;
using Mddso.Common.Mappers;
using Mddso.Common.Mediator.Integrations.Discovery.EnumerateReferences;
using Mddso.Common.Mediator.Integrations.Discovery.EnumerateStorageContent;
using Mddso.Common.Mediator.Integrations.Discovery.EnumerateStorageResources;
using Mddso.Common.Mediator.Integrations.Discovery.StartDiscovery;
using Mddso.Common.Models;
using Mddso.Common.RpcResponses;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using MediatR;
using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Discovery service class that implements the <see cref="IDiscoveryService"/> interface.
/// </summary>
public sealed class DiscoveryService : IDiscoveryService, IEventBusHostedService
{
    /// <summary>
    /// Shared by every instance because it is static, so the limit applies process-wide rather than
    /// per service. Initial and maximum counts are equal, so at most MaxConcurrentDiscoveries
    /// discoveries run at once and Release can never raise the count above that limit.
    /// </summary>
    private static readonly SemaphoreSlim DiscoverySemaphore = new(
        CommonEnvironmentVariables.MaxConcurrentDiscoveries,
        CommonEnvironmentVariables.MaxConcurrentDiscoveries
    );

    private readonly IMediator _mediator;
    private readonly IDiscoveryRequestFinishedHandler _discoveryRequestFinishedHandler;
    private readonly IServiceCapabilityResolver _capabilityResolver;
    private readonly IStorageEventBusService _eventBusService;
    private readonly IDiscoveryHelper _discoveryHelper;
    private readonly IDnsResolver _dnsResolver;
    private readonly ICrossDomainBundleUploader _crossDomainBundleUploader;
    private readonly ILogger<DiscoveryService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DiscoveryService"/> class.
    /// </summary>
    /// <param name="mediator">
    /// Mediator instance used for command and query handling in the application. This allows for the execution of
    /// requests and notifications across the application, facilitating loose coupling between components.
    /// </param>
    /// <param name="discoveryRequestFinishedHandler">
    /// Handler instance responsible for processing the completion of a discovery request.
    /// </param>
    /// <param name="capabilityResolver">
    /// Resolver instance responsible for determining the capabilities of the service.
    /// </param>
    /// <param name="eventBusService">Service instance responsible for storage event bus communication.</param>
    /// <param name="logger">Logger instance for logging.</param>
    /// <param name="discoveryHelper">Helper used to deserialize received storage content.</param>
    /// <param name="dnsResolver">Resolver providing the address of this service.</param>
    /// <param name="crossDomainBundleUploader">Uploader started when a cross-domain bundle is received.</param>
    public DiscoveryService(IMediator mediator,
        IDiscoveryRequestFinishedHandler discoveryRequestFinishedHandler,
        IServiceCapabilityResolver capabilityResolver,
        IStorageEventBusService eventBusService,
        IDiscoveryHelper discoveryHelper,
        IDnsResolver dnsResolver,
        ICrossDomainBundleUploader crossDomainBundleUploader,
        ILogger<DiscoveryService> logger)
    {
        _mediator = mediator;
        _discoveryRequestFinishedHandler = discoveryRequestFinishedHandler;
        _capabilityResolver = capabilityResolver;
        _eventBusService = eventBusService;
        _discoveryHelper = discoveryHelper;
        _dnsResolver = dnsResolver;
        _crossDomainBundleUploader = crossDomainBundleUploader;
        _logger = logger;
    }

    /// <summary>
    /// Handler invoked when the service has started successfully.
    /// This method subscribes to necessary events such as discovery requests, scan termination, storage content enumeration, workspace enumeration, and repository reference enumeration.
    /// It ensures that all required event handlers are registered to process incoming events for the service.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        // One full set of subscriptions is made per supported protocol type; a type that is not
        // supported gets no handlers at all.
        foreach (var protocolType in _capabilityResolver.GetSupportedProtocolTypes())
        {
            await SubscribeToEvents(protocolType, cancellationToken);

            // Only protocol types that serve gRPC bundles answer address requests and accept
            // cross-domain bundles; the other types never receive these two events.
            if (protocolType.ServesGrpcBundles())
            {
                await _eventBusService.SubscribeToGetServiceAddressRpc(
                    GetServiceAddressRpcEventHandler,
                    protocolType,
                    cancellationToken
                );

                await _eventBusService.SubscribeToCrossDomainBundleReceivedEvent(
                    CrossDomainBundleReceivedEventHandler,
                    protocolType,
                    cancellationToken
                );
            }
        }
    }

    /// <summary>
    /// Subscribes to events.
    /// </summary>
    private async Task SubscribeToEvents(ProtocolType protocolType, CancellationToken cancellationToken)
    {
        await _eventBusService.SubscribeToRequestDiscoveryStartEvent(
            RequestDiscoveryStartEventHandler,
            protocolType,
            cancellationToken
        );

        await _eventBusService.SubscribeToScanStoppedEvent(
            ScanStoppedEventHandler,
            protocolType,
            cancellationToken
        );

        await _eventBusService.SubscribeToEnumerateStorageContentRequestEvent(
            EnumerateStorageContentEventHandler,
            protocolType,
            cancellationToken
        );

        await _eventBusService.SubscribeToEnumerateStorageResourcesRequestEvent(
            EnumerateStorageResourcesEventHandler,
            protocolType,
            cancellationToken
        );

        await _eventBusService.SubscribeToEnumerateRepositoryReferencesRequestEvent(
            EnumerateRepositoryReferencesEventHandler,
            protocolType,
            cancellationToken
        );

        await _eventBusService.SubscribeToValidateStoragePartitionRpcEvent(
            ValidateStoragePartitionEventHandler,
            protocolType,
            cancellationToken
        );
    }

    /// <summary>
    /// Handles <see cref="RequestDiscoveryStartEvent"/> events. Initiates storage discovery.
    /// </summary>
    /// <param name="requestDiscoveryStartEvent">A <see cref="RequestDiscoveryStartEvent"/> event.</param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    private async Task RequestDiscoveryStartEventHandler(
        RequestDiscoveryStartEvent requestDiscoveryStartEvent,
        CancellationToken cancellationToken = default
    )
    {
        // Cancellation is checked before deserializing so that no work starts for an event whose
        // token has already fired.
        cancellationToken.ThrowIfCancellationRequested();

        var scanMessage = JsonParser<ScanMessage>.Deserialize(requestDiscoveryStartEvent.ScanMetadata);

        // A message that cannot be parsed is logged and dropped without taking a semaphore slot,
        // so bad input never blocks other discoveries.
        if (scanMessage is null)
        {
            _logger.LogError("Failed to start storage discovery. Scan information cannot be deserialized.");
            return;
        }

        var protocolType = requestDiscoveryStartEvent.DiscoveryInformation.StorageProtocolType;

        // Waiting here queues further requests once the limit is reached. If the token is
        // cancelled while waiting, the wait throws and nothing is acquired, so the finally below
        // is correctly never reached.
        await DiscoverySemaphore.WaitAsync(cancellationToken);

        // The slot stays held through both the discovery command and the finished-handler call, so
        // the completion reporting counts towards the concurrency limit too.
        try
        {
            var startDiscoveryCommandResponse = await _mediator.Send(
                new StartDiscoveryCommandRequest
                {
                    RequestDiscoveryStartEvent = requestDiscoveryStartEvent,
                    ScanMessage = scanMessage
                },
                cancellationToken
            );

            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(
                scanMessage,
                startDiscoveryCommandResponse.DiscoveryRequestFinishedInformation,
                protocolType,
                cancellationToken
            );
        }
        finally
        {
            // Released in finally so that a failed or cancelled discovery still frees its slot;
            // otherwise each exception would permanently shrink the limit.
            DiscoverySemaphore.Release();
        }
    }

    /// <summary>
    /// Handles <see cref="ScanStoppedEvent"/> events.
    /// </summary>
    /// <param name="scanStoppedEvent">A <see cref="ScanStoppedEvent"/> event.</param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    private static Task ScanStoppedEventHandler(
        ScanStoppedEvent scanStoppedEvent,
        CancellationToken cancellationToken = default
    )
    {
        // Only honours cancellation; a stopped scan causes no further work here.
        cancellationToken.ThrowIfCancellationRequested();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles <see cref="EnumerateStorageContentEvent"/> events. Enumerates storage content.
    /// </summary>
    /// <param name="enumerateStorageContentEvent">
    /// An <see cref="EnumerateStorageContentEvent"/> event.
    /// </param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    private async Task<EnumerateStorageContentRpcResponse> EnumerateStorageContentEventHandler(
        EnumerateStorageContentEvent enumerateStorageContentEvent,
        CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        // On failure the helper returns null and reports the reason through error, which is passed
        // back to the caller as the response message.
        var storageMessage = _discoveryHelper.DeserializeStorageContent(enumerateStorageContentEvent, out var error);

        if (storageMessage == null)
        {
            _logger.LogError("The received StorageMessage is invalid");

            return new EnumerateStorageContentRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = error
            };
        }

        // Exceptions from the query are turned into an Error response instead of escaping, so the
        // RPC caller always receives an answer.
        try
        {
            var enumerateStorageContentQueryResponse = await _mediator.Send(
                new EnumerateStorageContentQueryRequest
                {
                    EnumerateStorageContentEvent = enumerateStorageContentEvent,
                    StorageMessage = storageMessage
                },
                cancellationToken
            );

            // Result comes from the query's own result, so a query that reports failure without
            // throwing is still returned as a failure.
            return new EnumerateStorageContentRpcResponse
            {
                Result =
                        enumerateStorageContentQueryResponse.Result.ToRpcResponseResultType(),
                ResponseMessage = enumerateStorageContentQueryResponse.ResponseMessage,
                Content = enumerateStorageContentQueryResponse.Content
            };
        }
        catch (Exception exception)
        {
            _logger.LogError(exception,
                "Enumerate storage content for {StorageType} has failed.",
                enumerateStorageContentEvent.ProtocolType);

            return new EnumerateStorageContentRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = exception.Message
            };
        }
    }

    /// <summary>
    /// Handles <see cref="EnumerateRepositoryReferencesEvent"/> events.
    /// </summary>
    /// <param name="enumerateRepositoryReferencesEvent">
    /// A <see cref="EnumerateRepositoryReferencesEvent"/> event.
    /// </param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    private async Task<EnumerateRepositoryReferenceResponse> EnumerateRepositoryReferencesEventHandler(
        EnumerateRepositoryReferencesEvent enumerateRepositoryReferencesEvent,
        CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        // As with content enumeration, any exception becomes an Error response carrying the
        // exception message.
        try
        {
            var enumerateRepositoryReferencesQueryResponse = await _mediator.Send(
                new EnumerateRepositoryReferencesQueryRequest
                {
                    EnumerateRepositoryReferencesEvent = enumerateRepositoryReferencesEvent
                },
                cancellationToken
            );

            return new EnumerateRepositoryReferenceResponse
            {
                Result =
                        enumerateRepositoryReferencesQueryResponse.Result.ToRpcResponseResultType(),
                ResponseMessage = enumerateRepositoryReferencesQueryResponse.ResponseMessage,
                References = enumerateRepositoryReferencesQueryResponse.References,
                DefaultReference = enumerateRepositoryReferencesQueryResponse.DefaultReference,
                TotalReferences =
                        enumerateRepositoryReferencesQueryResponse
                                .TotalReferences
            };
        }
        catch (Exception exception)
        {
            _logger.LogError(exception,
                "Enumerate repository references for protocol type {ProtocolType} has failed.",
                enumerateRepositoryReferencesEvent.ProtocolType);

            return new EnumerateRepositoryReferenceResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = exception.Message
            };
        }
    }

    /// <summary>
    /// Handles <see cref="EnumerateStorageResourcesEvent"/> events.
    /// </summary>
    /// <param name="enumerateStorageResourcesEvent">
    /// An <see cref="EnumerateStorageResourcesEvent"/> event.
    /// </param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    private async Task<EnumerateStorageResourcesResponse> EnumerateStorageResourcesEventHandler(
        EnumerateStorageResourcesEvent enumerateStorageResourcesEvent,
        CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var enumerateWorkspacesQueryResponse = await _mediator.Send(
                new EnumerateWorkspacesQueryRequest
                {
                    EnumerateStorageResourcesEvent = enumerateStorageResourcesEvent
                },
                cancellationToken
            );

            return new EnumerateStorageResourcesResponse
            {
                Result = enumerateWorkspacesQueryResponse.Result.ToRpcResponseResultType(),
                ResponseMessage = enumerateWorkspacesQueryResponse.ResponseMessage,
                Resources = enumerateWorkspacesQueryResponse.Workspaces
            };
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Enumerate storage workspaces for protocol type {ProtocolType} has failed.",
                enumerateStorageResourcesEvent.ProtocolType);

            return new EnumerateStorageResourcesResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = exception.Message
            };
        }
    }

    private static Task<ValidateStoragePartitionRpcResponse> ValidateStoragePartitionEventHandler(
        ValidateStoragePartitionEvent validateStoragePartitionEvent,
        CancellationToken cancellationToken
    )
    {
        // Every partition is reported valid; the event contents are not inspected.
        cancellationToken.ThrowIfCancellationRequested();

        return Task.FromResult(
            new ValidateStoragePartitionRpcResponse
            {
                IsValid = true,
                Result = RpcResponse.ResultType.Success
            }
        );
    }

    private Task<GetServiceAddressRpcResponse> GetServiceAddressRpcEventHandler(
        GetServiceAddressRpcEvent getServiceAddressRpcEvent,
        CancellationToken cancellationToken)
    {
        return Task.FromResult(
            new GetServiceAddressRpcResponse
            {
                ServiceAddress = $"http://{_dnsResolver.ServiceAddress}:{CommonEnvironmentVariables.GrpcHttpPort}",
                Result = RpcResponse.ResultType.Success
            }
        );
    }

    private async Task CrossDomainBundleReceivedEventHandler(
        CrossDomainBundleReceivedEvent crossDomainBundleReceivedEvent,
        CancellationToken cancellationToken
    )
    {
        // The event is logged before the upload starts, so a failure inside StartUpload comes
        // after the record of receipt.
        cancellationToken.ThrowIfCancellationRequested();

        _logger.LogInformation(
            "Received notification for new cross-domain bundle. Service address: {ServiceAddress}",
            crossDomainBundleReceivedEvent.ServiceAddress
        );

        await _crossDomainBundleUploader.StartUpload(crossDomainBundleReceivedEvent, cancellationToken);
    }
}
