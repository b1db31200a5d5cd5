/*
 * Request to list a storage's resources, carrying the storage id, protocol and vendor types, and
 * the credentials as untyped JSON.
 */
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Mddso.Common.Events;

public class EnumerateStorageResourcesEvent : EventBusInternalMessage
{
    public required string StorageId { get; init; }
    public required ProtocolType ProtocolType { get; init; }
    public required VendorType VendorType { get; init; }
    public required JsonNode StorageCredentials { get; init; }
}
