/*
 * Tests the file advanced repository and the reuse cache against one seeded scan. SeedAsync stores
 * two files. setup.exe is infected and has a result with one critical CVE and one blocked licence.
 * bundle.zip is clean and has one archive child. Each test sets its tenant before calling
 * SeedAsync, then reads the scan as pages, findings, a summary, licences and SBOM data. The later
 * tests check that paging is stable, that archive children are handled, and that the reuse cache
 * maps content hashes to results.
 */
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.Data.Repositories;

public class ScanResultRepositoryTests
{
    // setup.exe: an infected file whose SBOM has one critical vulnerability and one blocked licence;
    // bundle.zip: a clean archive with one clean child.
    private const string InfectedResult = """
        {"data_id":"d1","process_info":{"result":"Blocked","blocked_reason":"Infected"},
         "sbom_info":{"final_verdict":{"verdict":"Deny","verdict_explanation":[],"vulnerable_package_count":1,
           "vulnerability_counts":{"critical":1,"high":0,"medium":0,"low":0,"unknown":0}},
          "overview_report":{"is_partial_report":false,"scan_mode":"full","vulnerability_counts":{"critical":1,"high":0,"medium":0,"low":0,"unknown":0},
           "packages":[{"package_name":"zlib","package_version":"1.2","ecosystem":"c","group":"g","target":"lib",
             "vulnerabilities":[{"id":"CVE-1","source":"nvd","severity":"critical"}],
             "licenses":{"allowed":[],"blocked":[{"id":"GPL-3.0"}]}}]}}}
        """;

    /// <summary>
    /// Only setup.exe gets a hash here. The archive child's ScanResultId and ParentId both point at
    /// the clean result, which links it to bundle.zip.
    /// </summary>
    private static async Task<(ServiceProvider Services, string ScanId, string ResultId)> SeedAsync()
    {
        var services = await DataServices.CreateAsync();
        var scanId = Guid.NewGuid().ToString();
        var resultId = Guid.NewGuid().ToString();
        await services.GetRequiredService<ICoreScanResultRepository>().Add(new CoreScanResult
        {
            Id = resultId, CoreScanResult = InfectedResult, ScanAllResultI = 1, LastUpdated = DateTime.UtcNow
        });
        var files = services.GetRequiredService<IFileRepository>();
        var infected = FileRepositoryTests.NewFile(scanId, "setup.exe", DateTime.UtcNow, ProcessingState.Completed, resultId);
        // This 64-character value is the hash that the reuse cache test looks up.
        infected.Hash = new string('a', 64);
        await files.AddFile(infected);
        var cleanId = Guid.NewGuid().ToString();
        await services.GetRequiredService<ICoreScanResultRepository>().Add(new CoreScanResult
        {
            Id = cleanId, CoreScanResult = """{"data_id":"d2","process_info":{"result":"Allowed"}}"""
        });
        await services.GetRequiredService<IArchiveCoreScanResultRepository>().Add(new ArchiveScanResult
        {
            Id = Guid.NewGuid().ToString(), ScanResultId = cleanId, ParentId = cleanId,
            CoreScanResult = """{"data_id":"child","process_info":{"result":"Allowed"}}"""
        });
        // bundle.zip is stamped one second after setup.exe, so the two files have different times.
        await files.AddFile(FileRepositoryTests.NewFile(scanId, "bundle.zip", DateTime.UtcNow.AddSeconds(1), ProcessingState.Completed, cleanId));
        return (services, scanId, resultId);
    }

    [Fact]
    public async Task Results_of_a_scan_are_read_as_files_findings_summary_and_sbom()
    {
        // Set in the test's own flow: a value set inside an awaited method does not flow back.
        TenantProvider.SetCurrentTenant("results-tenant");
        var (services, scanId, resultId) = await SeedAsync();
        var advanced = services.GetRequiredService<IFileAdvancedRepository>();

        // QueryOptions(0, 10) asks for the first page of up to ten items, which is enough for both
        // files.
        var page = await advanced.GetScanResultsByScanId(scanId, new QueryOptions(0, 10));
        Assert.Equal(["bundle.zip", "setup.exe"], page.Items.Select(f => f.Name).Order());
        Assert.Equal(resultId, page.Items.Single(f => f.Name == "setup.exe").ScanResult?.Id);
        // The search "Setup" matches "setup.exe", so the name search ignores case.
        var searched = await advanced.GetScanResultsByScanId(scanId, new QueryOptions(0, 10, search: "Setup"));
        Assert.Equal("setup.exe", Assert.Single(searched.Items).Name);

        // A file still waiting for its result is listed without one.
        await services.GetRequiredService<IFileRepository>().AddFile(FileRepositoryTests.NewFile(scanId, "waiting.txt", DateTime.UtcNow, ProcessingState.Available));
        var findings = await advanced.GetFilesWithScanFindingsByScanId(scanId, new QueryOptions(0, 10));
        var infected = Assert.Single(findings.Items, f => f.Name == "setup.exe");
        Assert.True(infected.IsMalware);
        // bundle.zip counts as an archive because an archive child is stored under its result.
        // setup.exe has none.
        Assert.False(infected.IsArchive);
        Assert.True(Assert.Single(findings.Items, f => f.Name == "bundle.zip").IsArchive);
        Assert.Equal("CVE-1", Assert.Single(infected.Vulnerabilities).Id);
        Assert.False(Assert.Single(findings.Items, f => f.Name == "waiting.txt").HasCoreResult);

        var summary = await advanced.GetScanSummaryByScanId(scanId);
        // Three files are counted, including waiting.txt, which has no result yet. Only setup.exe
        // counts as malware or critical.
        Assert.Equal(3, summary.TotalFiles);
        Assert.Equal(1, summary.MalwareFiles);
        Assert.Equal(1, summary.Critical);
        Assert.Empty(summary.AllowedLicenses);
        // The licence list is derived from its JSON field. A copy made with a different JSON value
        // yields MIT instead of the empty list.
        Assert.Equal("MIT", Assert.Single((summary with { AllowedLicensesJson = """[{"id":"MIT"}]""" }).AllowedLicenses).Id);

        Assert.Equal(["GPL-3.0"], await advanced.GetBlockedLicenseIdsByScanId(scanId));
        Assert.Contains(await advanced.StreamSbomInfoByScanId(scanId).ToListAsync(), s => s?.FinalVerdict.Verdict == "Deny");
        Assert.Equal("d1", (await advanced.GetFileScanResult(resultId, CancellationToken.None)).DataId);
    }

    [Fact]
    public async Task Pages_of_completed_files_with_equal_verdicts_neither_repeat_nor_skip_a_file()
    {
        TenantProvider.SetCurrentTenant("results-tenant");
        var (services, scanId, resultId) = await SeedAsync();
        // The six added files share setup.exe's result, so many files have equal verdicts, and the
        // paging order must still keep them apart.
        for (var i = 0; i < 6; i++)
        {
            await services.GetRequiredService<IFileRepository>().AddFile(
                FileRepositoryTests.NewFile(scanId, $"{i}.txt", DateTime.UtcNow, ProcessingState.Completed, resultId));
        }

        var names = new List<string>();
        // Four pages of two cover all eight files: bundle.zip, setup.exe and 0.txt through 5.txt.
        // Eight distinct names means no file was repeated or skipped.
        for (var page = 0; page < 4; page++)
        {
            names.AddRange((await services.GetRequiredService<IFileAdvancedRepository>().GetFilesByScanId(scanId, new QueryOptions(page, 2))).Select(f => f.Name));
        }

        Assert.Equal(8, names.Distinct().Count());
    }

    [Fact]
    public async Task Archive_children_are_counted_paged_and_deleted()
    {
        // Set in the test's own flow: a value set inside an awaited method does not flow back.
        TenantProvider.SetCurrentTenant("results-tenant");
        var (services, scanId, _) = await SeedAsync();
        var advanced = services.GetRequiredService<IFileAdvancedRepository>();

        // The count is taken per scan and reaches the child through bundle.zip's result.
        Assert.Equal(1, await advanced.CountArchiveScanResults(scanId, CancellationToken.None));
        var child = Assert.Single((await advanced.GetArchiveScanResults(scanId, new QueryOptions(0, 10))).Items);
        Assert.Equal("child", child.CoreResult.DataId);

        // The delete reports one removed row, after which the scan has no archive children.
        Assert.Equal(1, await advanced.DeleteArchiveScanResultsByIds([child.Id]));
        Assert.Equal(0, await advanced.CountArchiveScanResults(scanId, CancellationToken.None));
    }

    [Fact]
    public async Task Reuse_cache_points_each_scanned_content_hash_at_its_result()
    {
        // Set in the test's own flow: a value set inside an awaited method does not flow back.
        TenantProvider.SetCurrentTenant("results-tenant");
        var (services, scanId, resultId) = await SeedAsync();
        // The archive-discovery registrations add this one; it needs only what AddPostgresDbServices gives.
        var cache = ActivatorUtilities.CreateInstance<ScanReuseCacheRepository>(services);

        // Exactly one entry is expected, matching setup.exe, the only seeded file given a hash.
        Assert.Equal(1, await cache.PopulateFileResultsForScan(scanId, DateTime.UtcNow));
        // The unknown hash has no entry in the result. It is not returned with an empty value.
        var entries = await cache.GetByHashes([new string('a', 64), "unknown"]);
        Assert.Equal(resultId, Assert.Single(entries).Value.CoreScanResultId);

        await cache.Delete(new string('a', 64));
        Assert.Empty(await cache.GetByHashes([new string('a', 64)]));
    }
}
