using System.ComponentModel.DataAnnotations;

namespace Mddso.Common.Data.Repositories.Generics;

/// <summary>
/// Base object for all objects. Provides key.
/// </summary>
public abstract class BaseObject
{
    [Key]
    public string Id { get; init; } = string.Empty;
    public string? TenantId { get; init; }

    public abstract bool ApplySearch(string search);
}

/// <summary>
/// Base object for all objects. Provides key and row version.
/// </summary>
public abstract class ConcurrentBaseObject : BaseObject
{
    /// <summary>
    /// Maps to a concurrency token, so an update whose RowVersion differs from the stored one fails
    /// with a concurrency exception.
    /// </summary>
    [Timestamp]
    public uint RowVersion { get; set; }
}
