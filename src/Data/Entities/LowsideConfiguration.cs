using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;

#pragma warning disable IDE0130
namespace Mddso.Common.Data.Entities;

public class LowsideConfiguration : BaseObject
{
    /// <summary>
    /// Protocol type of this configuration.
    /// </summary>
    public ProtocolType ProtocolType { get; init; }

    /// <summary>
    /// Unique identifier of the storage.
    /// </summary>
    public string StorageId { get; init; } = string.Empty;

    /// <summary>
    /// Unique display name of the storage.
    /// </summary>
    public string StorageName { get; init; } = string.Empty;

    /// <summary>
    /// Configuration valid or not.
    /// </summary>
    public bool Valid { get; init; }

    /// <summary>
    /// Ordinal, case-sensitive match on storage name, unlike the notification search; a null name
    /// never matches.
    /// </summary>
    public override bool ApplySearch(string search) => StorageName?.Contains(search) ?? false;
}
