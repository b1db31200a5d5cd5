/*
 * Storage description carried by discovery events, including optional credential fields.
 */
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using System.Text.Json;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public sealed class StorageInformation
{
    public required string Name { get; init; }
    public required string Source { get; init; }
    public required VendorType VendorType { get; init; }
    public required ProtocolType ProtocolType { get; init; }
    public required string StorageFunctionality { get; init; }
    public string? Credentials { get; set; }
    public string? ContentOfCredentialsFile { get; init; }
    public required string GroupId { get; init; }
    public string? AccountId { get; set; }
    public required StorageStatus StorageStatus { get; set; }
    public required string WorkflowId { get; set; }
    public IEnumerable<string>? SupportedEventTypes { get; set; }
    /// <summary>
    /// Builds an indented JSON summary that leaves out Credentials, ContentOfCredentialsFile,
    /// AccountId, GroupId, StorageStatus and WorkflowId. Two flags record only whether AccountId
    /// and the credentials file are non-blank, so an AccountId of spaces gives IsGrpcAccount false.
    /// </summary>
    public string ToSanitizedString()
    {
        return JsonSerializer.Serialize(new { Name, Source, VendorType, ProtocolType, StorageFunctionality, SupportedEventTypes, IsGrpcAccount = !string.IsNullOrWhiteSpace(AccountId), IsServiceAccount = !string.IsNullOrWhiteSpace(ContentOfCredentialsFile) }, _options);
    }

    /// <summary>
    /// Each instance has its own options, and with no enum converter set, enum values appear as
    /// numbers.
    /// </summary>
    private readonly JsonSerializerOptions _options = new()
    {
        WriteIndented = true
    };
}
