/*
 * Request and reply pairs for configuring and for creating an Rtp scan on a storage with a
 * workflow. Both requests are log messages, and both replies return an optional scan id.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public sealed class ConfigureRtpScanEvent : EventBusInternalLogMessage
{
    public required string StorageId { get; init; }
    public required string WorkflowId { get; init; }
    public required ScanConfigDto ScanConfigDto { get; init; }
    public string? ScanId { get; init; }
    public string? Name { get; init; }
    public string? ScanPartition { get; init; }
    public string? MdssBaseUrl { get; init; }
}

[Serializable]
public sealed class ConfigureRtpScanRpcResponse : RpcResponse
{
    public string? ScanId { get; init; }
}

[Serializable]
public sealed class CreateRtpScanEvent : EventBusInternalLogMessage
{
    public required string StorageId { get; init; }
    public required string WorkflowId { get; init; }
    public required string ScanPartition { get; init; }
    /// <summary>
    /// Sent as one string rather than a structured object, so sender and receiver must agree on its
    /// format.
    /// </summary>
    public required string AdditionalProperties { get; init; }
}

[Serializable]
public sealed class CreateRtpScanRpcResponse : RpcResponse
{
    public string? ScanId { get; init; }
}
