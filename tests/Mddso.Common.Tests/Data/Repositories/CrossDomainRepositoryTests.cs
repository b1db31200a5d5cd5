/*
 * Checks the lowside, highside, transmission-log and notification repositories directly against
 * the test database, each test on a fresh tenant from RepositoryHost. The tests cover lookups by
 * storage id, storage name and lowside storage name, setting validity in place, case-sensitive
 * search, advancing a log entry by its transmission id, and bulk deletion of notifications by
 * storage name.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Tests.Data.Repositories;

public class CrossDomainRepositoryTests
{
    [Fact]
    public async Task Lowside_and_highside_configurations_are_found_by_storage_and_validity_is_set_in_place()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var lowside = host.Get<ILowsideConfigurationRepository>();
        var highside = host.Get<IHighsideConfigurationRepository>();
        // Three fresh storage ids: one for the lowside being validated, one for a second lowside
        // left alone, and one for the highside target.
        var (source, other, target) = (RepositoryHost.NewId(), RepositoryHost.NewId(), RepositoryHost.NewId());
        var config = await lowside.Create(new LowsideConfiguration { Id = RepositoryHost.NewId(), StorageId = source, StorageName = "Lab Share" }, default);
        await lowside.Create(new LowsideConfiguration { Id = RepositoryHost.NewId(), StorageId = other, StorageName = "Archive" }, default);
        await highside.Create(new HighsideConfiguration { Id = RepositoryHost.NewId(), StorageId = target, StorageName = "Vault", LowsideStorageName = "Lab Share" }, default);

        // SetValidity returns true only when a row with that id exists; an unknown id gives false.
        Assert.True(await lowside.SetValidity(config.Id, true, default));
        Assert.False(await lowside.SetValidity(RepositoryHost.NewId(), true, default));

        Assert.True((await lowside.GetByStorageId(source, default))!.Valid);
        // The second lowside configuration was created without setting Valid, and it reads back as
        // false.
        Assert.False((await lowside.GetByStorageId(other, default))!.Valid);
        Assert.Equal(source, Assert.Single((await lowside.GetAll(new QueryOptions(search: "Lab"))).Items).StorageId);
        // "Lab" matches "Lab Share" while "lab" matches nothing, so the search is case-sensitive.
        Assert.Empty((await lowside.GetAll(new QueryOptions(search: "lab"))).Items);
        // The highside row is found by the lowside storage's name, "Lab Share", not by the
        // lowside's storage id.
        Assert.Equal(target, (await highside.GetByLowsideStorageName("Lab Share", default))?.StorageId);
        Assert.Equal("Vault", (await highside.GetByStorageId(target, default))?.StorageName);
    }

    [Fact]
    public async Task A_transmission_log_entry_is_advanced_in_place_by_its_transmission_id()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var logs = host.Get<ICrossDomainLogRepository>();
        var transmission = RepositoryHost.NewId();
        await logs.Create(new CrossDomainLog
        {
            Id = RepositoryHost.NewId(), TransmissionId = transmission, StorageId = "s", StorageName = "share", Step = CrossDomainLogStep.Scanning,
            Status = CrossDomainLogStatus.Ongoing, Timestamp = DateTime.UtcNow
        }, default);

        // UpdateStep finds the existing row by transmission id and rewrites its step, status and
        // exception message there.
        Assert.True(await logs.UpdateStep(transmission, CrossDomainLogStep.Sending, CrossDomainLogStatus.Failed, "link down"));
        var failed = await logs.GetByTransmissionId(transmission);
        Assert.Equal((CrossDomainLogStep.Sending, CrossDomainLogStatus.Failed, "link down"), (failed.Step, failed.Status, failed.ExceptionMessage));

        // Passing null as the message clears the earlier "link down".
        Assert.True(await logs.UpdateStep(transmission, CrossDomainLogStep.Imported, CrossDomainLogStatus.Successful, null));
        var done = await logs.GetByTransmissionId(transmission);
        Assert.Equal((CrossDomainLogStep.Imported, CrossDomainLogStatus.Successful, null), (done.Step, done.Status, done.ExceptionMessage));
        // An unknown transmission id updates nothing and returns false.
        Assert.False(await logs.UpdateStep(RepositoryHost.NewId(), CrossDomainLogStep.Imported, CrossDomainLogStatus.Successful, null));
    }

    [Fact]
    public async Task Storage_notifications_are_listed_and_removed_by_storage_name()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var notifications = host.Get<ICrossDomainNotificationRepository>();
        // Two notifications are stored for "share" and one for "other". Create does not merge them
        // by storage name, so all three rows exist.
        foreach (var (name, change) in new[] { ("share", NotificationChangeType.Added), ("share", NotificationChangeType.Deleted), ("other", NotificationChangeType.Moved) })
        {
            await notifications.Create(new CrossDomainNotification { Id = RepositoryHost.NewId(), StorageName = name, ChangeType = change, ReceivedAt = DateTime.UtcNow }, default);
        }

        Assert.Equal(3, (await notifications.GetAll(cancellationToken: default)).Items.Count());
        Assert.Equal("other", (await notifications.GetByStorageName("other", default)).StorageName);
        // The first call removes both "share" rows. The second finds none and returns false.
        Assert.True(await notifications.DeleteByStorageName("share", default));
        Assert.False(await notifications.DeleteByStorageName("share", default));
        Assert.Equal(["other"], (await notifications.GetAll()).Items.Select(n => n.StorageName));
    }
}
