/*
 * Declares the bus calls shared by every service, which IStorageEventBusService and
 * ICacheableEventBusService both extend.
 */
using Mddso.Common.Events;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Type-routed RPC and the service-address and bundle-notification calls every service shares.
/// </summary>
public interface ICommonEventBusService
{
    /// <summary>
    /// The new() constraint lets an implementation create an empty TResponse of the requested reply
    /// type.
    /// </summary>
    Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message, CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new();

    /// <summary>
    /// Unlike PublishRpc, the reply is nullable, so callers must handle a missing address.
    /// </summary>
    Task<GetServiceAddressRpcResponse?> PublishGetServiceAddressRpc(GetServiceAddressRpcEvent message,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Subscribes by capability. IStorageEventBusService adds an overload of the same name that is
    /// scoped by ProtocolType instead.
    /// </summary>
    Task SubscribeToGetServiceAddressRpc(
        Func<GetServiceAddressRpcEvent, CancellationToken, Task<GetServiceAddressRpcResponse>> callbackFunction,
        ServiceCapability serviceCapability,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The storage side subscribes to this event per protocol through
    /// SubscribeToCrossDomainBundleReceivedEvent.
    /// </summary>
    Task PublishCrossDomainBundleReceivedEvent(CrossDomainBundleReceivedEvent message,
        CancellationToken cancellationToken = default);
}
