/*
 * Publishes RPC messages on an event bus, picking bus options by message type. Only a type named
 * GetScanEvent has options; any other type throws ArgumentOutOfRangeException before anything is
 * published.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.EventBus;

public sealed class EventBusService : EventBusServiceBase, IEventBusService
{
    public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory)
    {
    }

    public async Task<TResponse> PublishRpc<TMessage, TResponse>(
        TMessage message, 
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage 
        where TResponse : RpcResponse, new()
    {
        // A cancelled token throws here, before options are looked up or anything is sent.
        cancellationToken.ThrowIfCancellationRequested();
        
        // Prepare the eventbus options
        var eventBusOptions = GetOptions<TMessage>();

        // Return the publish rpc result
        return await EventBus.PublishRpc<TMessage, TResponse>(message, eventBusOptions, cancellationToken);
    }

    /// <summary>
    /// Matches on the simple type name, so a class named GetScanEvent in any namespace qualifies;
    /// the exception's parameter name is the type's full name.
    /// </summary>
    private static EventBusOptions GetOptions<T>()
    {
        EventBusOptions eventBusOptions;
        if (typeof(T).Name == "GetScanEvent")
            eventBusOptions = Events.Discovery.DiscoveryEvents.GetOptions("GetScanEvent");
        else
        {
            throw new ArgumentOutOfRangeException(typeof(T).ToString(), "No corresponding handling for the provided event type");
        }

        return eventBusOptions;
    }
}
