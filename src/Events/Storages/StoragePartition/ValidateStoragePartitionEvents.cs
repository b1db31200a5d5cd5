/*
 * Request and reply for checking a storage partition against the storage's existing partitions for
 * a protocol type; the reply holds a single flag.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Events.Storages.StoragePartition;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ValidateStoragePartitionEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }
    /// <summary>
    /// Unlike the other request members, this may be null.
    /// </summary>
    public string? StoragePartition { get; set; }
    public required IList<string> ExistingStoragePartitions { get; init; }
    public required StorageProtocolType ProtocolType { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class ValidateStoragePartitionRpcResponse : RpcResponse
{
    /// <summary>
    /// Stays false unless the responder sets it.
    /// </summary>
    public bool IsValid { get; set; }
}
