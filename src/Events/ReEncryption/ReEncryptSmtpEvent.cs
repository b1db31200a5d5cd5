using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Events.ReEncryption;

/// <summary>
/// Not listed as a derived type on the base class, so it gets no discriminator when serialized as
/// the base type.
/// </summary>
[SerializableAttribute]
[ExcludeFromCodeCoverageAttribute(Justification = "We do not have unit tests for Events")]
public sealed class ReEncryptSmtpEvent : ReEncryptionCommandEvent { }
