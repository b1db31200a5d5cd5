/*
 * Records a change notification received for a named storage, with its protocol, change type,
 * receipt time and acknowledgement flag.
 */
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;
#pragma warning disable IDE0130

namespace Mddso.Common.Data.Entities;

public class CrossDomainNotification : BaseObject
{
    public string StorageName { get; init; } = string.Empty;
    public ProtocolType ProtocolType { get; init; }
    public NotificationChangeType ChangeType { get; init; }
    public DateTime ReceivedAt { get; init; }
    public bool Acknowledged { get; init; }

    public override bool ApplySearch(string search)
    {
        // Matches case-insensitively, so "store" matches "MyStorage"; a null StorageName yields
        // false.
        return StorageName?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
    }
    
}
