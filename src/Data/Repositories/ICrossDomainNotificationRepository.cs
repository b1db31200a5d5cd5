/*
 * Adds lookup and deletion of a cross-domain notification by storage name to the generic
 * repository; both calls require a cancellation token.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

public interface ICrossDomainNotificationRepository : IObjectRepository<CrossDomainNotification>
{
    Task<CrossDomainNotification> GetByStorageName(string storageName, CancellationToken cancellationToken);

    Task<bool> DeleteByStorageName(string storageName, CancellationToken cancellationToken);
}
