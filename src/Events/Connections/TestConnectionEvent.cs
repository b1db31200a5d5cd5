/*
 * Event asking to test a connection with the given protocol and credentials, optionally for a
 * storage, and its empty RPC reply.
 */
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Connections;

public class TestConnectionEvent : EventBusInternalLogMessage
{
    public required ProtocolType ProtocolType { get; init; }
    public required string Credentials { get; init; }
    
    public NewStorage? Service { get; init; }
}

public class TestConnectionEventRpcResponse : RpcResponse
{
}
