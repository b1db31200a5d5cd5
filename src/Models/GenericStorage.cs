namespace Mddso.Common.Models;

/// <summary>
/// The storage metadata a discovery request carries, read case-insensitively: the storage and the account
/// whose credentials open it.
/// </summary>
[Serializable]
public sealed class GenericStorage
{
    public string Name { get; init; } = string.Empty;
    public required string AccountId { get; init; }
}
