/*
 * RPC request to pre-process a remediation action, passing object, storage, scan and account
 * metadata as strings. StorageProtocolType is optional and defaults when omitted.
 */
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.MdssRemediations;

[Serializable]
public sealed class RemediationActionPreProcessRpcEvent : EventBusInternalMessage
{
    public required string ObjectMetadata { get; init; }
    public required string StorageMetadata { get; init; }
    public required string ScanMetadata { get; init; }
    public required RemediationActionType Action { get; init; }
    public ProtocolType StorageProtocolType { get; init; }
    public required string AccountMetadata { get; set; }
}
