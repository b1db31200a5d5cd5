/*
 * Carries a storage before and after an update, both as strings, for one protocol type.
 */
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public sealed class UpdateOtherStoragesEvent : EventBusInternalMessage
{
    public required ProtocolType ProtocolType { get; init; }
    public required string OldStorage { get; init; }
    public required string UpdatedStorage { get; init; }
}
