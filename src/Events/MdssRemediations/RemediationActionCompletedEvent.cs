/*
 * Bus message that reports the outcome of one remediation action on an object. It carries the
 * result, the error, the retry count, the action details, and the storage and account metadata as
 * strings. Every member except ScanInstanceId is required, so object initialisers must set them
 * all.
 */
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.MdssRemediations;

[Serializable]
public sealed class RemediationActionCompletedEvent : EventBusInternalMessage
{
    public required string                             ObjectId              { get; set; }
    public          string?                            ScanInstanceId        { get; set; }
    public required int                                RetryCount            { get; set; }
    public required RemediationError                   RemediationError      { get; set; }
    public required RemediationResult                  Result                { get; set; }
    public required string                             StorageMetadata       { get; set; }
    public required ProtocolType                       StorageProtocolType   { get; set; }
    public required string                             AccountMetadata       { get; set; }
    public required RemediationActionDetails           ActionDetails         { get; set; }
    /// <summary>
    /// RemediationType is a plain int rather than an enum.
    /// </summary>
    public required int                                RemediationType       { get; set; }
}
