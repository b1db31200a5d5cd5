using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;

#pragma warning disable IDE0130
namespace Mddso.Common.Data.Entities;

/// <summary>
/// Receiving-side storage settings; LowsideStorageName and LowsideProtocolType link this entry to
/// the sending-side configuration.
/// </summary>
public class HighsideConfiguration : BaseObject
{
    /// <summary>
    /// Protocol type of the lowside configuration.
    /// </summary>
    public ProtocolType LowsideProtocolType { get; init; }

    /// <summary>
    /// Unique identifier of the storage.
    /// </summary>
    public string StorageId { get; init; } = string.Empty;

    /// <summary>
    /// Unique display name of the storage.
    /// </summary>
    public string StorageName { get; init; } = string.Empty;

    /// <summary>
    /// The unique display name from the lowside.
    /// </summary>
    public string LowsideStorageName { get; init; } = string.Empty;

    /// <summary>
    /// Configuration valid or not.
    /// </summary>
    public bool Valid { get; init; }

    /// <summary>
    /// Ordinal, case-sensitive match on this side's StorageName only; LowsideStorageName is not
    /// searched.
    /// </summary>
    public override bool ApplySearch(string search) => StorageName?.Contains(search) ?? false;
}
