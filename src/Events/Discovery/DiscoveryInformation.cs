/*
 * Base discovery request holding the mode and the storage protocol. Serializing through the base
 * type tags each of the three derived types with its class name.
 */
using System.Text.Json.Serialization;
using Mddso.Common.Models;

namespace Mddso.Common.Events.Discovery;

[Serializable]
[JsonDerivedType(typeof(DirectoryDiscoveryInformation), nameof(DirectoryDiscoveryInformation))]
[JsonDerivedType(typeof(ObjectDiscoveryInformation), nameof(ObjectDiscoveryInformation))]
[JsonDerivedType(typeof(StorageDiscoveryInformation), nameof(StorageDiscoveryInformation))]
public class DiscoveryInformation
{
    public DiscoveryMode DiscoveryMode { get; set; }
    public ProtocolType StorageProtocolType { get; set; }
}
