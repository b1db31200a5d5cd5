using Mddso.Common.Events.Discovery;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Tells whether a storage points at the same location as one of the others; what a location is depends on
/// the protocol, so the connector supplies it.
/// </summary>
public interface IServiceEqualityComparer
{
    bool HasSameLocation(StorageMessage storage, IEnumerable<StorageMessage> storages);
}
