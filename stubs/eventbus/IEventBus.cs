// Stand-in for the maker's eventbus.common package: the bus operations the services call through EventBusServiceBase.EventBus.
using jalridex.mdcs.common;

namespace jalridex.mdss.eventbus.common;

public interface IEventBus
{
    Task Publish<TMessage>(TMessage message, EventBusOptions options, CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage;

    Task Subscribe<TMessage>(EventBusOptions options, Func<TMessage, CancellationToken, Task> callback,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage;

    Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message, EventBusOptions options,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new();

    // No new() on TResponse: some responses have required members.
    Task SubscribeRpc<TMessage, TResponse>(EventBusOptions options, Func<TMessage, CancellationToken, Task<TResponse>> callback,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse;

    Task<int> GetNumberOfMessagesInQueue(string queueName, MessagePriority priority, CancellationToken cancellationToken = default);
}
