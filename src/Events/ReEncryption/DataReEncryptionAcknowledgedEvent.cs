/*
 * Reports one service's acknowledgement of a re-encryption step. It is keyed by Id and SagaId and
 * states whether the step succeeded along with the new key. ErrorMessage is the only optional
 * member.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ReEncryption;

[SerializableAttribute]
[ExcludeFromCodeCoverageAttribute(Justification = "We do not have unit tests for Events")]
public class DataReEncryptionAcknowledgedEvent : EventBusInternalMessage
{
    public required string  Id           { get; set; }
    public required string  SagaId       { get; set; }
    public required string  ServiceName  { get; set; }
    public required bool    IsSuccess    { get; set; }
    public required string  NewKey       { get; set; }
    public          string? ErrorMessage { get; set; }
}
