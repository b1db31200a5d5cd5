/*
 * Exercises the cross-domain notification service against the test database, through a container
 * built with the host's data and cross-domain registrations, on a fresh tenant so only this test's
 * rows are seen. It checks that a second upsert for the same storage changes the existing row
 * instead of adding one, and it also covers listing, getting and deleting by id, and deleting by
 * storage name.
 */
using jalridex.mdcs.common;
using Mddso.Common.Data.Entities;
using Mddso.Common.Extensions;
using Mddso.Common.Models;
using Mddso.Common.Providers;
using Mddso.Common.Services.Classes;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.CrossDomain;

public class CrossDomainNotificationTests
{
    [Fact]
    public async Task Pending_notifications_are_kept_one_per_storage_listed_and_deleted()
    {
        TenantProvider.SetCurrentTenant("notifications-" + Guid.NewGuid().ToString("N"));
        await TestDatabase.EnsureReadyAsync();
        await using var services = new ServiceCollection().AddLogging().AddPostgresDbServices()
            .AddCrossDomainServices<FramingStrategy>().AddSingleton<Transfers>().BuildServiceProvider();
        var notifications = services.GetRequiredService<ICrossDomainNotificationService>();

        // The first upsert gives the only row for "share". Its Id and ReceivedAt are kept to
        // compare with the same row after it is upserted again with protocol type 7.
        await notifications.UpsertPendingNotification("share", (ProtocolType)1);
        var first = Assert.Single(await notifications.GetAll());
        await notifications.UpsertPendingNotification("share", (ProtocolType)7);
        await notifications.UpsertPendingNotification("other", (ProtocolType)1);

        // After the second upsert the same Id still exists with protocol type 7. Its change type,
        // acknowledgement and ReceivedAt are unchanged.
        var again = await notifications.GetById(first.Id);
        Assert.Equal(((ProtocolType)7, NotificationChangeType.Added, false, first.ReceivedAt),
            (again!.ProtocolType, again.ChangeType, again.Acknowledged, again.ReceivedAt));
        Assert.Equal(["other", "share"], (await notifications.GetAll()).Select(n => n.StorageName).Order());
        Assert.True(await notifications.Delete(first.Id));
        Assert.Null(await notifications.GetById(first.Id));
        // Upserting "other" again still leaves one row for it, and "share" is already gone, so
        // deleting by storage name empties the tenant.
        await notifications.UpsertPendingNotification("other", (ProtocolType)1);
        await notifications.DeleteNotificationsForStorage("other");
        Assert.Empty(await notifications.GetAll());
    }
}
