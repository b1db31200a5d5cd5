/*
 * Connects a storage-side service to the event bus: it publishes discovery lifecycle events and
 * registers handlers for storage, discovery, remediation, API, connection and internal-service
 * requests. Most subscription methods build a routing key from a fixed prefix plus a protocol or
 * vendor type, get options from a per-area helper, and hand them to the inherited EventBus. They
 * use SubscribeRpc when the callback returns a response and Subscribe when it returns only a Task.
 * Every public method checks the cancellation token before touching the bus. Publishing the
 * object-discovery-finished event first measures the file-queue backlog and may hold a per-scan
 * throttle flag in a hash cache until that event is published.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Classes;
using Mddso.Common.Events;
using Mddso.Common.Events.Connections;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Events.Storages.StoragePartition;
using Mddso.Common.Events.WebHooks;
using Mddso.Common.RpcResponses;
using Mddso.Common.Models;
using Mddso.Common.Resilience;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Services.Classes;

public class StorageEventBusService : CommonEventBusService, IStorageEventBusService
{
	/// <summary>
	/// Used only to log that a scan's throttle flag was removed after publishing.
	/// </summary>
	private ILogger<StorageEventBusService> _logger;
	/// <summary>
	/// Holds the per-scan throttle flags written and removed by
	/// PublishObjectDiscoveryFinishedEvent.
	/// </summary>
	private readonly ICacheHashService _cacheHashService;

	public StorageEventBusService(
		IEventBusFactory eventBusFactory, 
		ICacheServiceFactory cacheServiceFactory,
		ILogger<StorageEventBusService> logger
	) : base(eventBusFactory)
	{
		_logger = logger;
		// The hash service is created once here and reused by every call on this instance.
		_cacheHashService = cacheServiceFactory.CreateHashService();
	}

	/// <summary>
	/// Publishes with the named discovery options for this event type; nothing else is read or
	/// changed.
	/// </summary>
	public async Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		EventBusOptions options = DiscoveryEvents.GetOptions("DiscoveryRequestFinishedEvent");
		await EventBus.Publish(message, options, cancellationToken);
	}

    /// <summary>
    /// Runs the backlog check through a throttle policy, publishes the event, then removes the
    /// throttle flag only if this call set it.
    /// </summary>
    public async Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Captured by the lambda below; it stays false unless the backlog check finds too many
		// pending file messages.
		bool objectDiscoveryThrottled = false;
		// The key embeds the scan id, so a ScanId of 42 gives "ScanId-42-Throttled" and each scan
		// has its own flag.
		string scanThrottleKey = $"ScanId-{message.ScanId}-Throttled";
		// The lambda returns the queue depth so the policy gets a result, but this method discards
		// that result and relies only on the captured flag.
		await DiscoveryThrottlePolicies.DiscoveryThrottleMaxPendingFilesPolicy.ExecuteAsync(
			async (CancellationToken token) =>
			{
				// Reads the depth of the object scan queue for this message's priority, so
				// backlogs at other priorities are not counted.
				int numberOfFileMessages = await EventBus.GetNumberOfMessagesInQueue("object_ready_for_scan_queue", message.MessagePriority);
				// The comparison is strict: with a threshold of 1000, a depth of 1000 sets no
				// flag, while 1001 does.
				if (numberOfFileMessages > CommonEnvironmentVariables.DiscoveryThrottleFileCount)
				{
					// The one-day absolute expiry makes the flag lapse even if the removal after
					// publishing never runs, for example when Publish throws.
					await _cacheHashService.Set(scanThrottleKey, true, new CacheOptions()
					{
						ExpirationType = ExpirationType.Absolute,
						ExpirationTimeSpan = TimeSpan.FromDays(1)
					}, cancellationToken);
					// Set only after the cache write completes; once true, a later run of the
					// lambda inside the same call does not reset it.
					objectDiscoveryThrottled = true;
				}

				return numberOfFileMessages;
			}, cancellationToken);

		// The event is published whether or not the backlog check set the flag.
		EventBusOptions options = DiscoveryEvents.GetOptions("ObjectDiscoveryFinishedEvent");
		await EventBus.Publish(message, options, cancellationToken);

		// A flag left by an earlier call is not removed here unless this call set it again;
		// otherwise it lasts until it expires.
		if(objectDiscoveryThrottled)
		{
			await _cacheHashService.RemoveCacheItem(scanThrottleKey, cancellationToken);
			_logger.LogInformation("Throttling disabled for {ScanId}", message.ScanId);
		}
	}

	/// <summary>
	/// Publishes the given start event again with the named discovery options, unchanged.
	/// </summary>
	public async Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		EventBusOptions options = DiscoveryEvents.GetOptions("StartDiscoveryEvent");
		await EventBus.Publish(message, options, cancellationToken);
	}

	/// <summary>
	/// Registers the create-storage handler as RPC, so the callback's CreateStorageRpcResponse is
	/// the reply to the request.
	/// </summary>
	public async Task SubscribeToCreateStorageRpcEvent(Func<CreateStorageEvent, CancellationToken, Task<CreateStorageRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// The enum's ToString keeps the member name's case, so each protocol value gets its own
		// routing key and queue.
		string eventType = $"create_storage_{protocolType}";
		// The queue name is the routing key plus "_queue" on the storages exchange; the edit,
		// update, credential and partition subscriptions below follow the same pattern.
		EventBusOptions options = StoragesEvents.GetDirectEventBusOptions($"{eventType}_queue", "storages_specific_storage", eventType);
		await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
	}

	public async Task SubscribeToEditStorageRpcEvent(Func<EditStorageEvent, CancellationToken, Task<EditStorageRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		string eventType = $"edit_storage_{protocolType}";
		EventBusOptions options = StoragesEvents.GetDirectEventBusOptions($"{eventType}_queue", "storages_specific_storage", eventType);
		await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
	}

	public async Task SubscribeToUpdateOtherStoragesEvent(Func<UpdateOtherStoragesEvent, CancellationToken, Task<UpdateOtherStoragesRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		string eventType = $"update_other_storages_{protocolType}";
		EventBusOptions options = StoragesEvents.GetDirectEventBusOptions($"{eventType}_queue", "storages_specific_storage", eventType);
		await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
	}

	public async Task SubscribeToValidateCredentialsRpcEvent(Func<ValidateCredentialsEvent, CancellationToken, Task<ValidateCredentialsRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		string eventType = $"validate_credentials_request_{protocolType}";
		EventBusOptions options = StoragesEvents.GetDirectEventBusOptions($"{eventType}_queue", "storages_specific_storage", eventType);
		await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
	}

	/// <summary>
	/// Subscribe rather than SubscribeRpc is used because the callback returns a plain Task and
	/// sends no reply.
	/// </summary>
	public async Task SubscribeToRequestDiscoveryStartEvent(Func<RequestDiscoveryStartEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		string eventType = $"request_discovery_{protocolType}";
		EventBusOptions options = DiscoveryEvents.GetDirectEventBusOptions($"{eventType}_queue", "discovery_storage_discovery", eventType);
		await EventBus.Subscribe(options, callbackFunction, cancellationToken);
	}

	public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Only this subscription lowercases the protocol in the name and builds no separate
		// routing key; the name goes to the scan-stopped fanout options.
		EventBusOptions options = ScanEvents.GetScanStoppedFanoutEventOptions($"stop_{protocolType.ToString().ToLower()}_discovery");
		await EventBus.Subscribe(options, callbackFunction, cancellationToken);
	}

	public async Task SubscribeToEnumerateStorageContentRequestEvent(Func<EnumerateStorageContentEvent, CancellationToken, Task<EnumerateStorageContentRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		string eventType = $"enumerate_storage_content_{protocolType}";
		// The queue name is lowercased but the routing key keeps the enum's case, and no "_queue"
		// suffix is added.
		EventBusOptions options = ApiToStorageEvents.GetDirectEventBusOptions(eventType.ToLower(), "api_to_specific_storage", eventType);
		await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
	}

	public async Task SubscribeToEnumerateRepositoryReferencesRequestEvent(Func<EnumerateRepositoryReferencesEvent, CancellationToken, Task<EnumerateRepositoryReferenceResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		string eventType = $"enumerate_repository_references_{protocolType}";
		EventBusOptions options = ApiToStorageEvents.GetDirectEventBusOptions(eventType.ToLower(), "api_to_specific_storage", eventType);
		await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
	}

	public async Task SubscribeToEnumerateStorageResourcesRequestEvent(Func<EnumerateStorageResourcesEvent, CancellationToken, Task<EnumerateStorageResourcesResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// The prefix here is "enumerate_storage_resources_content", which differs from the content
		// enumeration key above.
		string eventType = $"enumerate_storage_resources_content_{protocolType}";
		EventBusOptions options = ApiToStorageEvents.GetDirectEventBusOptions(eventType.ToLower(), "api_to_specific_storage", eventType);
		await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
	}

	/// <summary>
	/// The plural delete subscription uses its own routing key and queue, separate from the
	/// single-file delete below.
	/// </summary>
	public async Task SubscribeToRequestDeleteFilesRemediationEvent(Func<RequestDeleteFilesRemediationEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		string eventType = $"request_delete_files_remediation_{protocolType}";
		EventBusOptions options = RemediationEvents.GetDirectEventBusOptions($"{eventType}_queue", "remediation_to_specific_storage", eventType);
		await EventBus.Subscribe(options, callbackFunction, cancellationToken);
	}

    public async Task SubscribeToRequestDeleteFileRemediationEvent(Func<RequestDeleteFileRemediationEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
    {
	    cancellationToken.ThrowIfCancellationRequested();

	    // Shares the remediation exchange with the plural variant but differs from it by the
	    // "file" versus "files" key.
	    string eventType = $"request_delete_file_remediation_{protocolType}";
	    EventBusOptions options = RemediationEvents.GetDirectEventBusOptions($"{eventType}_queue", "remediation_to_specific_storage", eventType);
	    await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

	public async Task SubscribeToRequestCopyFilesRemediationEvent(Func<RequestCopyFilesRemediationEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		string eventType = $"request_copy_files_remediation_{protocolType}";
		EventBusOptions options = RemediationEvents.GetDirectEventBusOptions($"{eventType}_queue", "remediation_to_specific_storage", eventType);
		await EventBus.Subscribe(options, callbackFunction, cancellationToken);
	}

	/// <summary>
	/// The single-file copy handler is kept apart from the plural copy handler in the same way.
	/// </summary>
	public async Task SubscribeToRequestCopyFileRemediationEvent(Func<RequestCopyFileRemediationEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		string eventType = $"request_copy_file_remediation_{protocolType}";
		EventBusOptions options = RemediationEvents.GetDirectEventBusOptions($"{eventType}_queue", "remediation_to_specific_storage", eventType);
		await EventBus.Subscribe(options, callbackFunction, cancellationToken);
	}

	/// <summary>
	/// Keyed by vendor type instead of protocol, so one vendor's handler receives metadata queries
	/// for that vendor.
	/// </summary>
	public async Task SubscribeToExtractScanMetadataRequestEvent(Func<ExtractScanMetadataRequest, CancellationToken, Task<ExtractScanMetadataResponse>> callbackFunction, VendorType vendorType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// As with the other API-to-storage keys, only the queue name is lowercased.
		string eventType = $"extract_scan_metadata_query_{vendorType}";
		EventBusOptions options = ApiToStorageEvents.GetDirectEventBusOptions(eventType.ToLower(), "api_to_specific_storage", eventType);
		await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
	}

	public async Task SubscribeToGetWebhookEventTypesRequestEvent(Func<GetWebhookEventTypesRequest, CancellationToken, Task<GetWebhookEventTypesResponse>> callbackFunction, VendorType vendorType, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Also keyed by vendor type; the handler returns the webhook event types as an RPC reply.
		string eventType = $"get_webhook_event_types_{vendorType}";
		EventBusOptions options = ApiToStorageEvents.GetDirectEventBusOptions(eventType.ToLower(), "api_to_specific_storage", eventType);
		await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
	}

    public async Task SubscribeToRequestDownloadObjectInformationRpcEvent(Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Uses the discovery exchange and the "_queue" suffix, like the discovery-start
        // subscription.
        string eventType = $"request_object_download_{protocolType}";
        EventBusOptions options = DiscoveryEvents.GetDirectEventBusOptions($"{eventType}_queue", "discovery_storage_discovery", eventType);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToDeleteScannedFilesEvent(Func<DeleteScannedFilesEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
	    cancellationToken.ThrowIfCancellationRequested();
	    
	    // Options come from the inherited generic GetOptions for the event type, so no protocol is
	    // appended and every caller gets the same queue shape.
	    await EventBus.Subscribe(GetOptions<DeleteScannedFilesEvent>(), callbackFunction, cancellationToken);
    }

    public async Task SubscribeToValidateStoragePartitionRpcEvent(Func<ValidateStoragePartitionEvent, CancellationToken, Task<ValidateStoragePartitionRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        string eventType = $"validate_storage_partition_{protocolType}";
        EventBusOptions options = StoragesEvents.GetDirectEventBusOptions($"{eventType}_queue", "storages_specific_storage", eventType);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToTestConnectionRpcEvent(Func<TestConnectionEvent, CancellationToken, Task<TestConnectionEventRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // Here the routing key is the full queue name, "_queue" suffix included, unlike the other
        // direct subscriptions.
        string queueName = $"test_connection_{protocolType}_queue";
        string routingKey = queueName;
        EventBusOptions options = ConnectionsEvents.GetDirectEventBusOptions(queueName, "connections_events", routingKey);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetServiceAddressRpc(Func<GetServiceAddressRpcEvent, CancellationToken, Task<GetServiceAddressRpcResponse>> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        string eventType = $"discover_service_address_{protocolType}";
        // Queue name and routing key are both the bare event type on the internal services
        // exchange, with no suffix and no lowercasing.
        EventBusOptions options = InternalServiceEvents.GetDirectEventBusOptions(eventType, "internal_services", eventType);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToCrossDomainBundleReceivedEvent(Func<CrossDomainBundleReceivedEvent, CancellationToken, Task> callbackFunction, ProtocolType protocolType, CancellationToken cancellationToken = default)
    {
	    cancellationToken.ThrowIfCancellationRequested();
	    
	    // Uses the same pattern as the service-address RPC, but Subscribe is used because the
	    // callback returns no response.
	    string eventType = $"notify_service_{protocolType}";
	    EventBusOptions options = InternalServiceEvents.GetDirectEventBusOptions(eventType, "internal_services", eventType);
	    await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }
}
