using Mddso.Common.Events;
using Mddso.Common.Models;

namespace Mddso.Common.Helpers;

/// <summary>
/// Turns the storage descriptions that discovery requests carry into messages; null when they cannot be read.
/// </summary>
public interface IDiscoveryHelper
{
    Task<DiscoveryStorageMessage?> GetStorageMessage(string storageMetadata, ProtocolType protocolType, CancellationToken cancellationToken);
    Events.Discovery.StorageMessage? DeserializeStorageContent(EnumerateStorageContentEvent enumerateStorageContentEvent, out string? errorMessage);
}
