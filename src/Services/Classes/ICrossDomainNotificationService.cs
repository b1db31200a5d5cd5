/*
 * Manages cross-domain notifications: it upserts a pending one for a storage and protocol, deletes
 * them by storage or by id, and reads them.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;

namespace Mddso.Common.Services.Classes;

public interface ICrossDomainNotificationService
{
    Task UpsertPendingNotification(string storageName, ProtocolType protocolType, CancellationToken cancellationToken = default);
    Task DeleteNotificationsForStorage(string storageName, CancellationToken cancellationToken = default);
    Task<IEnumerable<CrossDomainNotification>> GetAll(CancellationToken cancellationToken = default);
    Task<CrossDomainNotification?> GetById(string id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a bool, unlike the storage-wide delete, which returns nothing.
    /// </summary>
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
}
