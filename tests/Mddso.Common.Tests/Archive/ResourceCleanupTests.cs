using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Events;
using Mddso.Common.Jobs;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;
using static Mddso.Common.Tests.Archive.ArchiveServices;

namespace Mddso.Common.Tests.Archive;

/// <summary>
/// The temporary files of archive discovery go when the bus says a scan's files may be deleted, or, for
/// finished scans, when the maintenance job runs on the host's Quartz scheduler.
/// </summary>
public class ResourceCleanupTests
{
    [Fact]
    public async Task A_scans_tracked_files_and_folders_are_deleted_when_the_bus_announces_it()
    {
        var builder = Host.CreateApplicationBuilder();
        await builder.Services.AddArchiveDiscoveryAsync();
        builder.Services.AddInProcessEventBus()
            .AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>()
            .AddTransient<ICacheServiceFactory, CacheServiceFactory>()
            .AddSingleton<IStorageEventBusService, StorageEventBusService>()
            .AddSingleton<IEventBusHostedService, ScannedFileManagementService>();
        using var host = builder.Build();
        await host.StartAsync();
        var tracker = host.Services.GetRequiredService<IResourceTracker>();
        var (scanId, otherScanId) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        var (folder, file, otherFolder) = (NewFolder(), Path.Combine(NewFolder(), "entry.txt"), NewFolder());
        tracker.TrackFolder(scanId, folder);
        tracker.TrackFile(scanId, file);
        tracker.TrackFolder(otherScanId, otherFolder);

        // Published as the scan service does: on the scan fanout exchange.
        await host.Services.GetRequiredService<IEventBusFactory>().GetEventBus().Publish(new DeleteScannedFilesEvent { ScanId = scanId },
            new EventBusOptions("delete_scanned_file_queue", "scan_fanout", ExchangeType.Fanout, "any", new QueueOptions(false, false, true)));

        await WaitUntil(() => !Directory.Exists(folder) && !File.Exists(file));
        Assert.True(Directory.Exists(otherFolder));
        await host.StopAsync();
    }

    [Fact]
    public async Task The_maintenance_job_removes_leftovers_of_finished_scans_but_not_of_running_ones()
    {
        // The scans are read for this tenant, on the scheduler's threads too (they start in this flow).
        TenantProvider.SetCurrentTenant($"archive-{Guid.NewGuid():N}");
        var builder = Host.CreateApplicationBuilder();
        await builder.Services.AddArchiveDiscoveryAsync();
        builder.Services.AddMaintenanceJobs().AddQuartzHostedService();
        using var host = builder.Build();
        var tracker = host.Services.GetRequiredService<IResourceTracker>();
        var (finished, running) = (NewFolder(), NewFolder());
        tracker.TrackFolder(await AddScan(host.Services, ScanningState.Completed), finished);
        tracker.TrackFolder(await AddScan(host.Services, ScanningState.Running), running);

        // The job's trigger fires as soon as the scheduler starts.
        await host.StartAsync();

        await WaitUntil(() => !Directory.Exists(finished));
        Assert.True(Directory.Exists(running));
        Assert.Equal(0, await tracker.CleanupLeftovers());
        Assert.True(Directory.Exists(running));
        await host.StopAsync();
    }
}
