/*
 * Describes a storage for discovery by name and protocol type, optionally with credentials of a
 * chosen message type.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Events;

[Serializable]
public class DiscoveryStorageMessage
{
    public required string Name { get; init; }
    public required StorageTypeMessage StorageType { get; init; }
}

/// <summary>
/// T is limited to CredentialsMessage subtypes, so each storage kind carries its own credential
/// shape while still being usable as the base message.
/// </summary>
public class DiscoveryStorageMessage<T> : DiscoveryStorageMessage where T : CredentialsMessage
{
    public required T Credentials { get; init; }
}

[Serializable]
public sealed class StorageTypeMessage
{
    public StorageTypeMessage() { }

    /// <summary>
    /// SetsRequiredMembers lets this constructor satisfy the required ProtocolType, so new
    /// StorageTypeMessage(p) needs no object initializer; the parameterless constructor still does.
    /// </summary>
    [SetsRequiredMembers]
    public StorageTypeMessage(ProtocolType protocolType)
    {
        ProtocolType = protocolType;
    }

    public required ProtocolType ProtocolType { get; init; }
}
