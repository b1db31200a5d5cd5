/*
 * Request and reply for API key lookup: the request pairs a query type with a value, and the
 * reply's key list can only be set at initialization.
 */
using System.Collections.Generic;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ApiKey
{
    [Serializable]
    public sealed class GetApiKeysRpcEvent : EventBusInternalMessage
    {
        public required ApiKeyQueryType QueryType { get; set; }
        public required string Value { get; set; }
    }

    [Serializable]
    public sealed class GetApiKeysRpcResponse : RpcResponse
    {
        public IEnumerable<ApiKeyDto>? ApiKeys { get; init; }
    }
}
