/*
 * Bundles a storage message, scan message, discovery information and storage-specific data into
 * one immutable record. Every property is required, so object initializers must set all four.
 */
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using DiscoveryInformation = Mddso.Common.Events.Discovery.DiscoveryInformation;


namespace Mddso.Common.Models;

public sealed record DiscoveryData
{
    public required DiscoveryStorageMessage StorageMessage { get; init; }
    public required ScanMessage ScanMessage { get; init; }
    public required DiscoveryInformation DiscoveryInformation { get; init; }
    public required StorageSpecificDiscoveryData StorageSpecificDiscoveryData { get; init; }
}
