/*
 * Tests the two rescan selectors and the factory that picks between them, using the shared
 * container and the test database. Each test sets the tenant first; ArrangeAsync then stores a
 * core scan result and a running scan. Select wraps each (path, hash) pair as a discovery event of
 * that scan, hands the batch to the selector with a seven-day period, and returns the paths it
 * keeps. AssertSkipped reads back the row the selector wrote for a dropped object. The reuse-cache
 * selector matches on hash alone; the file selector matches on path and hash against earlier file
 * rows.
 */
using System.Security.Cryptography;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using static Mddso.Common.Tests.Archive.ArchiveServices;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Tests.Archive;

/// <summary>
/// With a workflow's rescan filter on, the objects of a scan whose content was scanned within the period are not
/// scanned again: each is recorded as a completed, skipped file carrying the earlier result.
/// </summary>
public class DiscoverySelectorTests
{
    [Fact]
    public async Task An_object_whose_hash_has_a_fresh_cached_result_is_dropped_and_recorded_as_a_skipped_file()
    {
        // Set in the test's own flow: a value set inside an awaited method does not flow back.
        TenantProvider.SetCurrentTenant("selector-tenant");
        var (services, scanId, resultId) = await ArrangeAsync();
        var (fresh, stale, uncached) = (NewHash(), NewHash(), NewHash());
        var cache = services.GetRequiredService<IScanReuseCacheRepository>();
        // Six days old is inside the seven-day period.
        await cache.Upsert(fresh, resultId, DateTime.UtcNow.AddDays(-6));
        // UtcNow minus seven days is already slightly older than seven days by the time the
        // selector reads its clock, so this entry counts as stale and is rescanned.
        await cache.Upsert(stale, resultId, DateTime.UtcNow.AddDays(-7));

        var selected = await Select<ReuseCacheDiscoverySelector>(services, scanId, ("/fresh", fresh), ("/stale", stale), ("/uncached", uncached));

        // The kept paths follow the input order with the dropped object removed. "/uncached" has
        // no cache row at all.
        Assert.Equal(["/stale", "/uncached"], selected);
        // The dropped object is not just filtered out: a completed row under this scan now points
        // at the cached result.
        await AssertSkipped(services, scanId, "/fresh", fresh, resultId);
    }

    [Fact]
    public async Task Each_tenant_keeps_its_own_cached_result_for_the_same_content()
    {
        TenantProvider.SetCurrentTenant("selector-tenant");
        var (services, _, resultId) = await ArrangeAsync();
        var (hash, cache) = (NewHash(), services.GetRequiredService<IScanReuseCacheRepository>());
        await cache.Upsert(hash, resultId, DateTime.UtcNow);

        TenantProvider.SetCurrentTenant("other-selector-tenant");
        // In the same flow, the other tenant sees nothing for the hash and then stores its own
        // result for it.
        Assert.Empty(await cache.GetByHashes([hash]));
        await cache.Upsert(hash, "other-result", DateTime.UtcNow);

        TenantProvider.SetCurrentTenant("selector-tenant");
        // The first tenant's entry survives the other tenant's Upsert of the same hash, so cache
        // rows are kept per tenant.
        Assert.Equal(resultId, (await cache.GetByHashes([hash]))[hash].CoreScanResultId);
    }

    [Fact]
    public async Task A_git_object_scanned_at_the_same_path_and_hash_within_the_period_is_dropped_and_recorded_as_a_skipped_file()
    {
        // Set in the test's own flow: a value set inside an awaited method does not flow back.
        TenantProvider.SetCurrentTenant("selector-tenant");
        var (services, scanId, resultId) = await ArrangeAsync();
        var (recent, old) = (NewHash(), NewHash());
        var files = services.GetRequiredService<IFileRepository>();
        // Scanned gives each row a new ScanId, so any match comes from earlier scans rather than
        // this one.
        await files.AddFile(Scanned("src/main.c", recent, resultId, DateTime.UtcNow.AddDays(-2)));
        await files.AddFile(Scanned("src/old.c", old, resultId, DateTime.UtcNow.AddDays(-10)));

        // "src/moved.c" has main.c's hash but a different path, so a path-and-hash match keeps it.
        // old.c is ten days old, past the period.
        var selected = await Select<HashFileDiscoverySelector>(services, scanId, ("src/main.c", recent), ("src/old.c", old), ("src/moved.c", recent));

        Assert.Equal(["src/old.c", "src/moved.c"], selected);
        await AssertSkipped(services, scanId, "src/main.c", recent, resultId);
    }

    [Fact]
    public async Task The_selector_is_picked_by_protocol_category_and_an_unknown_category_throws()
    {
        // The factory comes from the shared container, since picking a selector needs no database
        // state.
        var factory = (await SharedAsync()).GetRequiredService<IFileDiscoverySelectorFactory>();

        Assert.IsType<ReuseCacheDiscoverySelector>(factory.GetSelector(ProtocolType.DirectFile));
        Assert.IsType<ReuseCacheDiscoverySelector>(factory.GetSelector(ProtocolType.Archive));
        Assert.IsType<HashFileDiscoverySelector>(factory.GetSelector(ProtocolType.Git));
        Assert.IsType<HashFileDiscoverySelector>(factory.GetSelector(ProtocolType.GitLfs));
        // A cast value that the factory has no selector for raises the factory's own exception.
        Assert.Throws<FileDiscoverySelectorException>(() => factory.GetSelector((ProtocolType)999));
    }

    /// <summary>A running scan and a result scanned earlier, for the tenant of the calling flow.</summary>
    private static async Task<(IServiceProvider Services, string ScanId, string ResultId)> ArrangeAsync()
    {
        var services = await SharedAsync();
        var resultId = Guid.NewGuid().ToString();
        await services.GetRequiredService<ICoreScanResultRepository>().Add(new CoreScanResult
            { Id = resultId, CoreScanResult = """{"data_id":"d1","process_info":{"result":"Allowed"}}""" });
        // Fresh Guids keep these rows apart from those of other tests sharing the database.
        return (services, await AddScan(services, ScanningState.Running), resultId);
    }

    /// <summary>The paths of the objects, each discovered in the scan, that the selector keeps (rescan period: 7 days).</summary>
    private static async Task<IEnumerable<string>> Select<TSelector>(IServiceProvider services, string scanId,
        params (string Path, string Hash)[] objects) where TSelector : IFileDiscoverySelector
    {
        var selected = await services.GetRequiredService<TSelector>().SelectFilesForDiscovery(
            [.. objects.Select(o => Discovered(scanId, o.Path, o.Hash))], scanId, daysBeforeRescan: 7);
        return selected.Select(o => o.ObjectInformation.Path);
    }

    private static async Task AssertSkipped(IServiceProvider services, string scanId, string path, string hash, string resultId)
    {
        // The lookup uses the current scan together with path and hash, so rows from the earlier
        // scans made by Scanned cannot satisfy it.
        var skipped = await services.GetRequiredService<IFileRepository>().GetByScanIdAndPathAndHash(scanId, path, hash);
        Assert.NotNull(skipped);
        Assert.True(skipped.SkippedScan);
        Assert.Equal((ProcessingState.Completed, resultId), (skipped.ProcessingState, skipped.ScanResultId));
    }

    /// <summary>
    /// 32 random bytes give 64 lowercase hex characters, the length of a SHA-256 digest, so each
    /// hash is unique to its test.
    /// </summary>
    internal static string NewHash() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));

    private static File Scanned(string path, string hash, string resultId, DateTime completed) => new()
    {
        Id = Guid.NewGuid().ToString(), ScanId = Guid.NewGuid().ToString(), StorageId = "storage-1", Name = Path.GetFileName(path),
        Path = path, Hash = hash, ProcessingState = ProcessingState.Completed, ScanResultId = resultId, ScanCompletedTime = completed,
        Created = completed, LastModified = completed
    };

    /// <summary>
    /// Only the scan id, path and hash vary between calls. Size and the empty download information
    /// are the same for every object.
    /// </summary>
    internal static ObjectDiscoveryFinishedEvent Discovered(string scanId, string path, string hash) => new()
    {
        ScanId = scanId, ObjectDiscoveryType = ObjectDiscoveryType.Discovery, DownloadObjectInformation = new(),
        ObjectInformation = new ObjectInformation { ScanId = scanId, Name = Path.GetFileName(path), Path = path, Hash = hash, Size = 1 }
    };
}
