/*
 * Request for the information needed to download one stored object: its path, size, protocol,
 * storage and object metadata as strings, and an optional scan id. All properties use set, so they
 * stay mutable after construction.
 */
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events;

[Serializable]
public sealed class GenerateDownloadObjectInformationRpcEvent : EventBusInternalMessage
{
    public required string ObjectPath { get; set; }
    public required string StorageMessage { get; set; }
    public required string ObjectStorageMetadata { get; set; }
    public required StorageProtocolType ProtocolType { get; set; }
    public required long ObjectSize { get; set; }
    public string? ScanId { get; set; }
}
