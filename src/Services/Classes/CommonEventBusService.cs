/*
 * Publishes and subscribes messages on the event bus inherited from EventBusServiceBase. Generic
 * RPCs take their bus options from GetOptions, which picks them by the message type's name.
 * Service-address discovery and cross-domain bundle notices instead build direct options from a
 * queue name that ends in a protocol type or capability. A publisher and a subscriber meet only
 * when both produce the same name.
 */
using Mddso.Common.Events;
using Mddso.Common.Events.Accounts.AccountDbQuery;
using Mddso.Common.Events.Accounts.AddAccount;
using Mddso.Common.Events.Accounts.DeleteAccount;
using Mddso.Common.Events.Accounts.EnumerateAccountContent;
using Mddso.Common.Events.Accounts.UpdateAccount;
using Mddso.Common.Events.ApiKey;
using Mddso.Common.Events.Users;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Services.Classes;

public class CommonEventBusService : EventBusServiceBase, ICommonEventBusService
{
    public CommonEventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory)
    {
    }

    /// <summary>
    ///		Publish RPC to certain topic type
    ///		Listen on global response direct topic
    /// </summary>
    public async Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new()
    {
        // Fails fast on an already cancelled token before any lookup. GetOptions throws
        // ArgumentOutOfRangeException for any message type it does not list.
        cancellationToken.ThrowIfCancellationRequested();
        var optionsValues = GetOptions<TMessage>();
        return await EventBus.PublishRpc<TMessage, TResponse>(message, optionsValues, cancellationToken);
    }

    public async Task<GetServiceAddressRpcResponse?> PublishGetServiceAddressRpc(GetServiceAddressRpcEvent message, CancellationToken cancellationToken = default)
    {
        // ProtocolType takes precedence over ServiceCapabilities when both are set. The queue
        // suffix is the enum name of whichever one is non-null.
        var queueId = message.ProtocolType?.ToString() ?? message.ServiceCapabilities?.ToString();
        if (queueId == null)
        {
            throw new InvalidOperationException("ProtocolType or Capability need to be specified for GetServiceAddressRpcEvent");
        }

        // This uses the same prefix as SubscribeToGetServiceAddressRpc, so a request reaches a
        // subscriber only when its suffix equals that subscriber's capability name.
        var queueName = "discover_service_address_" + queueId;
        var options = InternalServiceEvents.GetDirectEventBusOptions(queueName, "internal_services", queueName);
        return await EventBus.PublishRpc<GetServiceAddressRpcEvent, GetServiceAddressRpcResponse>(message, options, cancellationToken);
    }
    
    public async Task SubscribeToGetServiceAddressRpc(
        Func<GetServiceAddressRpcEvent, CancellationToken, Task<GetServiceAddressRpcResponse>> callbackFunction, 
        ServiceCapability serviceCapability,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // The subscriber's queue is keyed by capability alone, e.g. "discover_service_address_"
        // followed by the capability's enum name.
        var queueName = "discover_service_address_" + serviceCapability.ToString();
        var options = InternalServiceEvents.GetDirectEventBusOptions(queueName, "internal_services", queueName);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task PublishCrossDomainBundleReceivedEvent(CrossDomainBundleReceivedEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Routes the event to a queue named after its protocol type, so each protocol type has its
        // own queue.
        var queueName = "notify_service_" + message.ProtocolType.ToString();
        var options = InternalServiceEvents.GetDirectEventBusOptions(queueName, "internal_services", queueName);
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// Chooses options by the simple type Name, not the full name, so same-named types from
    /// different namespaces map to the same entry. The two detailed-scan entries pass option names
    /// that differ from their class names.
    /// </summary>
    public static EventBusOptions GetOptions<T>()
    {
        return typeof(T).Name switch
        {
            nameof(StorageDbQueryMessage) => StoragesEvents.GetDirectEventBusOptions(
                "storage_db_query_queue", "storages", "storage_db_query"),
            nameof(GetDetailedScanRpcEvent) => DetailedScanEvents.GetOptions("GetDetailedScanEvent"),
            nameof(DeleteScannedFilesEvent) => DetailedScanEvents.GetOptions("DeleteScanArchiveEvent"),
            nameof(AddAccountEvent) => AccountsEvents.GetOptions(nameof(AddAccountEvent)),
            nameof(UpdateAccountEvent) => AccountsEvents.GetOptions(nameof(UpdateAccountEvent)),
            nameof(DeleteAccountEvent) => AccountsEvents.GetOptions(nameof(DeleteAccountEvent)),
            nameof(AccountDbQueryEvent) => AccountsEvents.GetOptions(nameof(AccountDbQueryEvent)),
            nameof(EnumerateAccountAvailableStorageUnitsRequestEvent) => AccountsEvents.GetOptions(
                nameof(EnumerateAccountAvailableStorageUnitsRequestEvent)),
            nameof(GetApiKeysRpcEvent) => ApiKeyEvents.GetOptions(nameof(GetApiKeysRpcEvent)),
            nameof(GetUsersEvent) => ApiToUserManagementEvents.GetOptions(nameof(GetUsersEvent)),
            _ => throw new ArgumentOutOfRangeException(typeof(T).ToString(), " No corresponding handling for the provided event type")
        };
    }
}
