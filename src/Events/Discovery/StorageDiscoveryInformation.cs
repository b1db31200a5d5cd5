/*
 * Storage-mode discovery request with no extra fields; construction sets DiscoveryMode to Storage.
 */
using System.Text.Json.Serialization;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public sealed class StorageDiscoveryInformation : DiscoveryInformation
{
    [JsonConstructor]
    public StorageDiscoveryInformation()
    {
        DiscoveryMode = DiscoveryMode.Storage;
    }
}
