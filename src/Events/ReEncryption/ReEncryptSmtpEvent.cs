using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Events.ReEncryption;

/// <summary>
/// Listed as a derived type on the base class, so it keeps its type when serialized as the base
/// type.
/// </summary>
[SerializableAttribute]
[ExcludeFromCodeCoverageAttribute(Justification = "We do not have unit tests for Events")]
public sealed class ReEncryptSmtpEvent : ReEncryptionCommandEvent { }
