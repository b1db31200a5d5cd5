/*
 * Event message describing a storage to create, along with the same account's other storages and
 * the storage protocol type.
 */
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public sealed class CreateStorageEvent : EventBusInternalMessage
{
    public required StorageInformation StorageInformation { get; init; }
    public required IEnumerable<StorageMessage> SameAccountStorages { get; set; }
    public required ProtocolType ProtocolType { get; init; }
}
