/*
 * Storage database query message with a query type and JSON content, both settable after
 * construction.
 */
using System.Text.Json.Nodes;

using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public sealed class StorageDbQueryMessage : EventBusInternalMessage
{
    public DbQueryType DbQueryType { get; set; }
    public JsonObject Content { get; set; }
}
