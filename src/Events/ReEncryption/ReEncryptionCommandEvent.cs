using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ReEncryption;

/// <summary>
/// Both commands are registered as derived types here, so each is written with a type
/// discriminator when serialized as the base type.
/// </summary>
[SerializableAttribute]
[JsonDerivedType(typeof(ReEncryptSsoEvent), nameof(ReEncryptSsoEvent))]
[JsonDerivedType(typeof(ReEncryptSmtpEvent), nameof(ReEncryptSmtpEvent))]
[ExcludeFromCodeCoverageAttribute(Justification = "We do not have unit tests for Events")]
public abstract class ReEncryptionCommandEvent : EventBusInternalMessage
{

    /// <summary>
    /// Id, SagaId and NewKey are required on every re-encryption command.
    /// </summary>
    public required string Id      { get; set; }
    public required string SagaId  { get; set; }
    public required string NewKey { get; set; }

}
