/*
 * Extends the common bus contract with what storage connectors publish and subscribe to. Three
 * methods publish: two send discovery progress, and one puts an existing start-discovery event
 * back on the bus. Every other method registers a callback for one incoming message type. Most of
 * these subscriptions are scoped to a ProtocolType, two are scoped to a VendorType, and the
 * delete-scanned-files subscription takes no scope. A callback that returns a typed response
 * answers an RPC, while a callback that returns a plain Task handles a one-way event with no value
 * to send back.
 */
using Mddso.Common.Events;
using Mddso.Common.Events.Connections;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Events.Storages.StoragePartition;
using Mddso.Common.Events.WebHooks;
using Mddso.Common.Models;
using Mddso.Common.RpcResponses;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// The storage connectors' side of the bus: per-protocol (or per-vendor) subscriptions and the discovery publishes.
/// </summary>
public interface IStorageEventBusService : ICommonEventBusService
{
    /// <summary>
    /// Marks the end of a whole discovery request, whereas the next method reports a single
    /// discovered object.
    /// </summary>
    Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message, CancellationToken cancellationToken = default);
    Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a StartDiscoveryEvent the caller already holds and publishes it again. This interface
    /// has no subscription to that event type.
    /// </summary>
    Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default);
    /// <summary>
    /// An RPC subscription: the CreateStorageRpcResponse the callback returns is the reply, and the
    /// registration is scoped to protocolType.
    /// </summary>
    Task SubscribeToCreateStorageRpcEvent(Func<CreateStorageEvent, CancellationToken, Task<CreateStorageRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    Task SubscribeToEditStorageRpcEvent(Func<EditStorageEvent, CancellationToken, Task<EditStorageRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    /// <summary>
    /// Also an RPC, so the publisher waits for the UpdateOtherStoragesRpcResponse the callback
    /// returns.
    /// </summary>
    Task SubscribeToUpdateOtherStoragesEvent(Func<UpdateOtherStoragesEvent, CancellationToken, Task<UpdateOtherStoragesRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    Task SubscribeToValidateCredentialsRpcEvent(Func<ValidateCredentialsEvent, CancellationToken, Task<ValidateCredentialsRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    /// <summary>
    /// The callback yields no value, so there is nothing to answer the sender with. This is a
    /// one-way event, unlike the RPC subscriptions above.
    /// </summary>
    Task SubscribeToRequestDiscoveryStartEvent(Func<RequestDiscoveryStartEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    /// <summary>
    /// The enumeration subscriptions here and in the next two methods follow the same pattern, each
    /// answering with its own response type.
    /// </summary>
    Task SubscribeToEnumerateStorageContentRequestEvent(Func<EnumerateStorageContentEvent, CancellationToken, Task<EnumerateStorageContentRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    Task SubscribeToEnumerateRepositoryReferencesRequestEvent(Func<EnumerateRepositoryReferencesEvent, CancellationToken, Task<EnumerateRepositoryReferenceResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    Task SubscribeToEnumerateStorageResourcesRequestEvent(Func<EnumerateStorageResourcesEvent, CancellationToken, Task<EnumerateStorageResourcesResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    /// <summary>
    /// The batch delete event and the single-file event in the next method are separate
    /// subscriptions, so a connector that handles both must register both callbacks.
    /// </summary>
    Task SubscribeToRequestDeleteFilesRemediationEvent(Func<RequestDeleteFilesRemediationEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    Task SubscribeToRequestDeleteFileRemediationEvent(Func<RequestDeleteFileRemediationEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    /// <summary>
    /// The copy events follow the same plural and singular split as the delete events above.
    /// </summary>
    Task SubscribeToRequestCopyFilesRemediationEvent(Func<RequestCopyFilesRemediationEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    Task SubscribeToRequestCopyFileRemediationEvent(Func<RequestCopyFileRemediationEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    /// <summary>
    /// Scoped by VendorType rather than ProtocolType, like the webhook subscription that follows.
    /// </summary>
    Task SubscribeToExtractScanMetadataRequestEvent(Func<ExtractScanMetadataRequest, CancellationToken, Task<ExtractScanMetadataResponse>> callbackFunction, VendorType vendorType, CancellationToken cancellationToken = default);
    Task SubscribeToGetWebhookEventTypesRequestEvent(Func<GetWebhookEventTypesRequest, CancellationToken, Task<GetWebhookEventTypesResponse>> callbackFunction, VendorType vendorType, CancellationToken cancellationToken = default);
    Task SubscribeToRequestDownloadObjectInformationRpcEvent(Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes no protocol or vendor, so this is the one subscription here that is not split by
    /// connector type.
    /// </summary>
    Task SubscribeToDeleteScannedFilesEvent(Func<DeleteScannedFilesEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Partition validation is answered as an RPC, and the callback's response is the reply.
    /// </summary>
    Task SubscribeToValidateStoragePartitionRpcEvent(Func<ValidateStoragePartitionEvent, CancellationToken, Task<ValidateStoragePartitionRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    /// <summary>
    /// Connection tests are also RPCs, scoped to protocolType like the credential validation above.
    /// </summary>
    Task SubscribeToTestConnectionRpcEvent(Func<TestConnectionEvent, CancellationToken, Task<TestConnectionEventRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    /// <summary>
    /// An overload of the inherited capability-based subscription, keyed by protocol instead of
    /// ServiceCapability.
    /// </summary>
    Task SubscribeToGetServiceAddressRpc(Func<GetServiceAddressRpcEvent, CancellationToken, Task<GetServiceAddressRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
    /// <summary>
    /// Receives the event that PublishCrossDomainBundleReceivedEvent sends.
    /// ICrossDomainBundleUploader.StartUpload takes the same event type.
    /// </summary>
    Task SubscribeToCrossDomainBundleReceivedEvent(Func<CrossDomainBundleReceivedEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default);
}
