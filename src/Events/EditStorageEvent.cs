/*
 * Event-bus message for editing a storage, carrying the storage, its stored information, the
 * protocol and the other existing storages.
 */
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public sealed class EditStorageEvent : EventBusInternalMessage
{
    public required StorageInformation StorageInformation { get; init; }
    public required StorageMessage Storage { get; init; }
    public required IEnumerable<StorageMessage> ExistingStorages { get; init; }
    public required ProtocolType ProtocolType { get; init; }
}
