/*
 * Sends an event bus message as an RPC and returns its typed RpcResponse, which must have a
 * parameterless constructor.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.EventBus;

public interface IEventBusService
{
    Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message, CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new();
}
