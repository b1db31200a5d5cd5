/*
 * Starts one remediation action on an object, carrying its metadata strings, protocol and action
 * details.
 */
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.MdssRemediations;

[Serializable]
public sealed class RemediationActionStartEvent : EventBusInternalMessage
{
    public required string ObjectId { get; set; }
    public required string ObjectMetadata { get; set; }
    public required string ScanMetadata { get; set; }
    public required string StorageMetadata { get; set; }
    public required string AccountMetadata { get; set; }
    /// <summary>
    /// Not required, so a new event starts at zero retries.
    /// </summary>
    public int RetryCount { get; set; }
    public required ProtocolType StorageProtocolType { get; set; }
    public string? ScanInstanceId { get; set; }
    public required RemediationActionDetails ActionDetails { get; set; }
    /// <summary>
    /// Stored as a plain int, unlike the enum-typed action type in ActionDetails.
    /// </summary>
    public required int RemediationType { get; set; }

}
