/*
 * Runs end-to-end discovery tests against DiscoveryHost. Each test sets a new tenant, starts the
 * host and stores a scan, often with a workflow and scan-reuse cache entries. It then subscribes
 * the downstream collectors, sets what the share listing returns, publishes requests and waits for
 * the finished requests. The assertions check which discovered objects the workflow's rescan
 * filter lets through, which sub-folder discoveries start, how failures end, and that concurrent
 * discoveries never pass the configured limit.
 */
using System.Collections.Concurrent;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Mddso.Common.Classes;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using Mddso.Common.Tests.Data.Repositories;
using Microsoft.Extensions.DependencyInjection;
using static Mddso.Common.Tests.Archive.DiscoverySelectorTests;
using static Mddso.Common.Tests.Discovery.DiscoveryHost;
using static Mddso.Common.Tests.Storage.StorageHost;

namespace Mddso.Common.Tests.Discovery;

/// <summary>
/// The scanning side asks a started connector host to discover a scan's share; the services downstream collect what
/// the host publishes. The discovery limit is process-wide, so these tests run one after another (one class).
/// </summary>
public sealed class DiscoveryTests
{
    /// <summary>
    /// Stored as the core scan result that each cache entry made by Cached points to.
    /// </summary>
    private const string ResultJson = """{"data_id":"d1","process_info":{"result":"Allowed"}}""";

    [Fact]
    public async Task A_scans_discovery_publishes_each_object_its_workflows_filter_keeps_then_the_finished_request_and_its_sub_folders()
    {
        TenantProvider.SetCurrentTenant("discovery-" + Guid.NewGuid().ToString("N"));
        await using var host = await Start(ProtocolType.DirectFile);
        var scanId = await host.AddScan(await host.AddWorkflow(daysBeforeRescan: 3));
        // With a three-day rescan window, recent was scanned a day ago and is held back, while
        // older, scanned five days ago, is outside the window and rescanned.
        var (recent, older) = (await Cached(host, daysAgo: 1), await Cached(host, daysAgo: 5));
        var (published, finished, started) = await Downstream(host);
        DiscoveryData? seen = null;
        host.Shares.Listings[scanId] = data =>
        {
            seen = data;
            // The finished information names docs and src as sub-folders and holds three objects:
            // /recent and /older with cached hashes, and /new with a hash never cached.
            return Task.FromResult(new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.StorageDiscoveryCompleted, "", ["docs", "src"])
            {
                DiscoveredObjects = [Discovered(scanId, "/recent", recent), Discovered(scanId, "/older", older), Discovered(scanId, "/new", NewHash())]
            });
        };

        await host.RequestDiscovery(scanId);
        // finished needs the pending files Downstream records, and two sub-folder starts are
        // expected, one per listed folder.
        await WaitUntil(() => finished.Count == 1 && started.Count == 2 && published.Count >= 2);

        // Publication order is not fixed, so paths are sorted before comparing; /recent is missing
        // because its scan falls within the window.
        Assert.Equal(["/new", "/older"], published.Select(o => o.ObjectInformation.Path).Order());
        // Downstream only records published objects, so this row for /recent, marked SkippedScan,
        // is written by the host itself.
        Assert.True((await host.Services.GetRequiredService<IFileRepository>().GetByScanIdAndPathAndHash(scanId, "/recent", recent))!.SkippedScan);
        var request = Assert.Single(finished);
        Assert.Equal((scanId, "run-1", DiscoveryRequestFinishedState.StorageDiscoveryCompleted),
            (request.ScanId, request.ScanExecutionId, request.DiscoveryRequestFinishedInformation.DiscoveryRequestFinishedState));
        Assert.Equal(["docs", "src"], started.Select(s => (DirectoryDiscoveryInformation)s.DiscoveryInformation)
            .Where(d => d.ScanExecutionId == "run-1" && d.StorageProtocolType == ProtocolType.DirectFile).Select(d => d.DirectoryDetails).Order());
        // seen holds the DiscoveryData the listing received: its storage message names the share
        // and carries the account's login, and its storage-specific data is the ShareData built
        // from the scan.
        var storage = Assert.IsType<DiscoveryStorageMessage<LoginMessage>>(seen!.StorageMessage);
        Assert.Equal(("share-1", new LoginMessage("scanner", Password), "share-1"),
            (storage.Name, storage.Credentials, Assert.IsType<ShareData>(seen.StorageSpecificDiscoveryData).StorageId));
    }

    [Fact]
    public async Task A_discovery_that_fails_in_the_connectors_listing_finishes_as_failed_for_its_folder()
    {
        TenantProvider.SetCurrentTenant("discovery-" + Guid.NewGuid().ToString("N"));
        await using var host = await Start(ProtocolType.DirectFile);
        var scanId = await host.AddScan(null);
        var (published, finished, started) = await Downstream(host);
        host.Shares.Listings[scanId] = _ => throw new IOException("The share is offline.");

        // The request names the folder docs, which the failed information reports back as its
        // current folder.
        await host.RequestDiscovery(scanId, discoveryInformation: new DirectoryDiscoveryInformation("docs", "run-1"));
        await WaitUntil(() => finished.Count == 1);

        var failed = Assert.Single(finished).DiscoveryRequestFinishedInformation;
        Assert.Equal((DiscoveryRequestFinishedState.StorageDiscoveryFailed, "docs"), (failed.DiscoveryRequestFinishedState, failed.CurrentFolderDetails));
        Assert.Empty(published);
        Assert.Empty(started);
        Assert.Contains("Storage discovery failed.", host.Logs.Logged);
    }

    [Fact]
    public async Task A_scan_not_stored_or_an_unknown_account_finishes_as_failed_and_unreadable_scan_metadata_is_dropped()
    {
        TenantProvider.SetCurrentTenant("discovery-" + Guid.NewGuid().ToString("N"));
        await using var host = await Start(ProtocolType.DirectFile);
        // unknownScan is a fresh id never stored as a scan.
        var (scanId, unknownScan) = (await host.AddScan(null), Guid.NewGuid().ToString());
        var (_, finished, _) = await Downstream(host);
        var listed = false;
        host.Shares.Listings[scanId] = _ =>
        {
            listed = true;
            return Listed();
        };

        // One consumer takes the requests in order, so the dropped one has been handled when the others finish.
        await host.RequestDiscovery(scanId, scanMetadata: "");
        await host.RequestDiscovery(unknownScan);
        await host.RequestDiscovery(scanId, account: "unknown-account");
        // Only two finish, because the request with empty metadata is dropped with a log entry;
        // the request for scanId with an unknown account never reaches its listing, as listed
        // staying false shows.
        await WaitUntil(() => finished.Count == 2);

        // The order matches the order in which the requests were published.
        Assert.Equal([unknownScan, scanId], finished.Select(f => f.ScanId));
        Assert.All(finished, f => Assert.Equal(DiscoveryRequestFinishedState.StorageDiscoveryFailed, f.DiscoveryRequestFinishedInformation.DiscoveryRequestFinishedState));
        Assert.Contains("Failed to start storage discovery. Scan information cannot be deserialized.", host.Logs.Logged);
        Assert.False(listed);
    }

    [Fact]
    public async Task With_the_workflows_filter_off_every_object_is_published_and_a_scan_whose_workflow_is_not_stored_publishes_nothing()
    {
        TenantProvider.SetCurrentTenant("discovery-" + Guid.NewGuid().ToString("N"));
        await using var host = await Start(ProtocolType.DirectFile);
        // unfiltered has a workflow with the filter off; orphaned names a workflow id that was
        // never stored.
        var (unfiltered, orphaned) = (await host.AddScan(await host.AddWorkflow(daysBeforeRescan: null)), await host.AddScan("missing-workflow"));
        var recent = await Cached(host, daysAgo: 1);
        var (published, finished, started) = await Downstream(host);
        host.Shares.Listings[unfiltered] = _ => Listed(Discovered(unfiltered, "/recent", recent), Discovered(unfiltered, "/new", NewHash()));
        host.Shares.Listings[orphaned] = _ => Listed(Discovered(orphaned, "/lost", NewHash()));

        await host.RequestDiscovery(orphaned);
        await host.RequestDiscovery(unfiltered);
        await WaitUntil(() => finished.Count == 2 && published.Count >= 2);

        // With the filter off, /recent is published despite its one-day-old scan, and nothing of
        // the orphaned scan is.
        Assert.Equal(["/new", "/recent"], published.Select(o => o.ObjectInformation.Path).Order());
        Assert.Equal([(orphaned, DiscoveryRequestFinishedState.StorageDiscoveryFailed), (unfiltered, DiscoveryRequestFinishedState.StorageDiscoveryCompleted)],
            finished.Select(f => (f.ScanId, f.DiscoveryRequestFinishedInformation.DiscoveryRequestFinishedState)));
        // Only unfiltered starts a sub-folder discovery, for the one folder Listed reports.
        Assert.Equal([unfiltered], started.Select(s => s.ScanId));
    }

    [Fact]
    public async Task No_more_discoveries_run_at_once_than_the_limit_and_the_rest_wait_for_a_slot()
    {
        TenantProvider.SetCurrentTenant("discovery-" + Guid.NewGuid().ToString("N"));
        // One route per protocol, each with its own consumer: six requests can arrive at once.
        ProtocolType[] protocols = [.. Enum.GetValues<ProtocolType>(), (ProtocolType)4, (ProtocolType)5];
        await using var host = await Start(protocols);
        var scanId = await host.AddScan(null);
        var (_, finished, _) = await Downstream(host);
        // RunContinuationsAsynchronously keeps SetResult from running the waiting listings on the
        // test's own thread; gate also serves as the lock for most.
        var (gate, running, most) = (new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously), 0, 0);
        host.Shares.Listings[scanId] = async _ =>
        {
            // running counts the listings in progress and most records its peak; both change while
            // other listings run on other threads.
            var now = Interlocked.Increment(ref running);
            lock (gate)
            {
                most = Math.Max(most, now);
            }

            await gate.Task;
            Interlocked.Decrement(ref running);
            return new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.StorageDiscoveryCompleted);
        };

        try
        {
            foreach (var protocol in protocols)
            {
                await host.RequestDiscovery(scanId, protocol);
            }

            // Once running reaches the limit, the extra 500 ms gives any request past the limit
            // time to start, so a peak above the limit would show in most.
            await WaitUntil(() => Volatile.Read(ref running) == CommonEnvironmentVariables.MaxConcurrentDiscoveries);
            await Task.Delay(500);
            lock (gate)
            {
                Assert.Equal(CommonEnvironmentVariables.MaxConcurrentDiscoveries, most);
            }
        }
        finally
        {
            // Released in finally so the held listings return whether or not the assertion passed.
            gate.SetResult();
        }

        // Every request finishes once the gate opens, including those that waited for a slot.
        await WaitUntil(() => finished.Count == protocols.Length);
    }

    /// <summary>
    /// The services downstream: the scanning side records each published object as a pending file (the finished
    /// request waits for that), and the discovery side takes finished requests and sub-folder starts.
    /// </summary>
    private static async Task<(ConcurrentQueue<ObjectDiscoveryFinishedEvent>, ConcurrentQueue<DiscoveryRequestFinishedEvent>, ConcurrentQueue<StartDiscoveryEvent>)>
        Downstream(DiscoveryHost host)
    {
        // Subscriptions are made before a test publishes any request, so no event is missed; each
        // published object is stored as an Available file named after the object.
        var files = host.Services.GetRequiredService<IFileRepository>();
        return (await host.Collect<ObjectDiscoveryFinishedEvent>(DiscoveryEvents.ObjectDiscoveryFinished, o => files.AddFile(
                FileRepositoryTests.NewFile(o.ScanId, o.ObjectInformation.Name, DateTime.UtcNow, ProcessingState.Available))),
            await host.Collect<DiscoveryRequestFinishedEvent>(DiscoveryEvents.DiscoveryRequestFinished),
            await host.Collect<StartDiscoveryEvent>(DiscoveryEvents.StartDiscovery));
    }

    /// <summary>
    /// A completed listing with the given objects and docs as its one sub-folder.
    /// </summary>
    private static Task<DiscoveryRequestFinishedInformation> Listed(params ObjectDiscoveryFinishedEvent[] found) =>
        Task.FromResult(new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.StorageDiscoveryCompleted, "", ["docs"])
            { DiscoveredObjects = [.. found] });

    /// <summary>A hash whose content was scanned the given days ago, in the scan-reuse cache.</summary>
    private static async Task<string> Cached(DiscoveryHost host, int daysAgo)
    {
        // Takes a new hash and result id; the core result is stored first, then the cache entry
        // links the hash to it with a scan time daysAgo days back, so daysAgo 5 gives now minus
        // five days.
        var (hash, resultId) = (NewHash(), Guid.NewGuid().ToString());
        await host.Services.GetRequiredService<ICoreScanResultRepository>().Add(new CoreScanResult { Id = resultId, CoreScanResult = ResultJson });
        await host.Services.GetRequiredService<IScanReuseCacheRepository>().Upsert(hash, resultId, DateTime.UtcNow.AddDays(-daysAgo));
        return hash;
    }
}
