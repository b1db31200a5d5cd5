/*
 * Manages pending cross-domain notifications per storage name on top of a notification repository.
 * UpsertPendingNotification looks up an entry by storage name and rewrites it if found, or creates
 * a new one otherwise. Either way the entry ends up unacknowledged with change type Added. The
 * remaining methods pass straight through to the repository.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models;

namespace Mddso.Common.Services.Classes;

public sealed class CrossDomainNotificationService(ICrossDomainNotificationRepository notificationRepository)
    : ICrossDomainNotificationService
{
    public async Task UpsertPendingNotification(string storageName, ProtocolType protocolType, CancellationToken cancellationToken = default)
    {
        var existing = await notificationRepository.GetByStorageName(storageName, cancellationToken);

        if (existing is not null)
        {
            // The existing entry is rebuilt rather than changed in place. Id, TenantId,
            // StorageName and ReceivedAt are kept, and the protocol type comes from the call.
            // Acknowledged is reset, so a notification that was already acknowledged becomes
            // pending again.
            var updated = new CrossDomainNotification
            {
                Id = existing.Id,
                TenantId = existing.TenantId,
                StorageName = existing.StorageName,
                ProtocolType = protocolType,
                ChangeType = NotificationChangeType.Added,
                ReceivedAt = existing.ReceivedAt,
                Acknowledged = false
            };
            await notificationRepository.Update(updated, cancellationToken);
        }
        else
        {
            var notification = new CrossDomainNotification
            {
                Id = Guid.CreateVersion7().ToString(),
                StorageName = storageName,
                ProtocolType = protocolType,
                ChangeType = NotificationChangeType.Added,
                ReceivedAt = DateTime.UtcNow,
                Acknowledged = false
            };
            await notificationRepository.Create(notification, cancellationToken);
        }
    }

    public Task DeleteNotificationsForStorage(string storageName, CancellationToken cancellationToken = default)
        => notificationRepository.DeleteByStorageName(storageName, cancellationToken);

    public async Task<IEnumerable<CrossDomainNotification>> GetAll(CancellationToken cancellationToken = default)
    {
        // Only the item list is returned; the second element of the repository result is
        // discarded.
        var (items, _) = await notificationRepository.GetAll(cancellationToken: cancellationToken);
        return items;
    }

    public Task<CrossDomainNotification?> GetById(string id, CancellationToken cancellationToken = default)
        => notificationRepository.GetById(id, cancellationToken);

    public Task<bool> Delete(string id, CancellationToken cancellationToken = default)
        => notificationRepository.Delete(id, cancellationToken);
}
