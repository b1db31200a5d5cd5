/*
 * Bus message that names an object-identity operation type, carries its payload as the string
 * ObjectIdentityDbRpc, and sets a priority.
 */
using System.Text.Json.Serialization;
using Mddso.Common.Events;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ObjectIdentity;

[Serializable]
public sealed class ObjectIdentityDbRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Marks the parameterless constructor for System.Text.Json, which then fills the properties
    /// through their setters.
    /// </summary>
    [JsonConstructor]
    public ObjectIdentityDbRpcEvent()
    { }
    
    public ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType objectIdentityDbEventType, string objectIdentityDbRpc, MessagePriority messagePriority)
    {
        ObjectIdentityDbEventType = objectIdentityDbEventType;
        // A null payload throws; MessagePriority is assigned to a member inherited from
        // EventBusInternalMessage.
        ObjectIdentityDbRpc = objectIdentityDbRpc ?? throw new ArgumentNullException(nameof(objectIdentityDbRpc));
        MessagePriority = messagePriority;
    }

    public ObjectIdentityDbEventType ObjectIdentityDbEventType { get; set; }
    public string ObjectIdentityDbRpc { get; set; }
}
