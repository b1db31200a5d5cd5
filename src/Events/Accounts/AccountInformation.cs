/*
 * Account data shapes carried by account events. AccountInformation holds the fields for a new
 * account, with most of them required. AccountMessage is a sealed form that adds an id.
 * UpdateAccountInformation makes every field nullable so that a caller can send only the values it
 * changes.
 */
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.Accounts;

[Serializable]
public class AccountInformation
{
    public required string Name { get; set; }
    public required string Description { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public string? Credentials { get; set; }
    /// <summary>
    /// Credentials and ContentOfCredentialsFile are both optional; nothing here requires either
    /// one.
    /// </summary>
    public string? ContentOfCredentialsFile { get; set; }
    public required bool AutoDiscovery { get; set; }
    public required string GroupId { get; set; }
    public IEnumerable<string>? StorageIds { get; set; }
    public required VendorType VendorType { get; set; }
}

public sealed class AccountMessage
{
    public required string Id { get; set; }
    public required string Name { get; set; }
    public required string Description { get; set; }
    public required string Credentials { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public required bool AutoDiscovery { get; set; }
    /// <summary>
    /// Named differently from GroupId in the other two classes.
    /// </summary>
    public required string AutodiscoveryDestinationGroupId { get; set; }
}

[Serializable]
public class UpdateAccountInformation
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? Credentials { get; set; }
    public string? ContentOfCredentialsFile { get; set; }
    public ProtocolType? ProtocolType { get; set; }
    public bool? AutoDiscovery { get; set; }
    public string? GroupId { get; set; }
    public VendorType? VendorType { get; set; }
}
