/*
 * Storage record sent with other storage events, such as the same-account list in
 * CreateStorageEvent. Identity fields are init-only, while status, account and group can be
 * reassigned after creation.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using jalridex.mdss.core.infrastructure;
using System.Text.Json.Serialization;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public class StorageMessage
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string StorageFunctionality { get; init; }
    public required string Source { get; init; }
    public required StorageType StorageType { get; init; }
    public required StorageStatus StorageStatus { get; set; }
    public required string AccountId { get; set; }
    public required string GroupId { get; set; }
    public CredentialsMessage? StorageCredentials { get; init; }
}
