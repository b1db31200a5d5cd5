/*
 * Tests the advanced scan repository, the basic scan repository and the statistics repository
 * within a fresh tenant. AddScan writes the scan rows directly through the context, anchored to
 * the fixed day Day. It adds a statistics row only when a risk score is given, and one file row
 * per name. The tests cover custom filters, paging with statistics, the latest completed scan per
 * repository, replacing additional properties, lookups by id and type, and statistics CRUD. Hour
 * offsets passed to AddScan set each scan's start order, and the latest-scan tests depend on that
 * order.
 */
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models;
using Microsoft.EntityFrameworkCore;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Tests.Data.Repositories;

public class ScanRepositoryTests
{
    /// <summary>
    /// A fixed base time keeps every start and stop time in the tests predictable.
    /// </summary>
    private static readonly DateTime Day = new(2025, 3, 1, 0, 0, 0, DateTimeKind.Utc);

    // The scan engine owns "scans", so rows go in through the context, with statistics and files where given.
    private static async Task<string> AddScan(RepositoryHost host, string storageId, string name, int hour,
        ScanType type = ScanType.OnDemand, ScanningState state = ScanningState.Completed, string? repositoryId = null,
        int? riskScore = null, string? protocol = null, params string[] fileNames)
    {
        // The statistics row reuses the scan id, so each scan has at most one statistics row.
        var id = RepositoryHost.NewId();
        await using var context = host.Context();
        // The repository id is used as the partition, the repository id and the repository name.
        // Every scan uses workflow "wf" and reference "main".
        context.ScanWithProps.Add(new ScanCompositeProjectionSql
        {
            Id = id, Name = name, StorageId = storageId, UserId = "user", ScanType = type, ScanningState = state,
            StartTime = Day.AddHours(hour), StopTime = Day.AddHours(hour + 1), RealTimeStartDate = Day, ScanPartition = repositoryId,
            AdditionalProperties = new AdditionalProperties
            {
                RepositoryId = repositoryId, RepositoryName = repositoryId, RepositoryReference = "main", WorkflowId = "wf", ProtocolType = protocol
            }
        });
        // A scan without a risk score gets no statistics row. Reads with statistics should then
        // fall back to ScanStatistics.Default or leave the scan out.
        if (riskScore is { } risk)
        {
            context.ScanStatistics.Add(new ScanStatistics { Id = id, RiskScore = risk, TotalFiles = 4, AllowedLicenses = [], BlockedLicenses = [] });
        }

        context.Files.AddRange(fileNames.Select(f => new File { Id = RepositoryHost.NewId(), ScanId = id, Name = f, ScanCompletedTime = Day }));
        await context.SaveChangesAsync();
        return id;
    }

    [Fact]
    public async Task Custom_filters_select_scans_by_storage_type_and_repository()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var scans = host.Get<IScanAdvancedRepository>();
        var realTime = await AddScan(host, "s1", "rt", 1, ScanType.RealTime, repositoryId: "r1");
        await AddScan(host, "s1", "od", 2, repositoryId: "r1");
        await AddScan(host, "s2", "other", 3, ScanType.RealTime, repositoryId: "r2");

        // Combines two filters, storage "s1" and scan type "realtime". Only the "rt" scan matches
        // both, and the lower-case type value is accepted.
        var filters = scans.AddCustomFilter([scans.CreateCustomFilter(scans.StorageIdFieldName, "s1")],
            scans.CreateCustomFilter(scans.ScanTypeFieldName, "realtime"));
        var found = Assert.Single(await scans.GetScansByCustomFilters(filters));

        Assert.Equal(realTime, found.Id);
        Assert.Equal("wf", found.WorkflowId);
        Assert.Equal("r1", found.ScanExtProps.RepositoryId);
        Assert.Empty(found.Errors);
        // A filter on repository r1 alone matches two scans: the real-time one and the on-demand
        // one.
        Assert.Equal(2, await scans.CountByCustomFilters(scans.CreateCustomFilter(scans.RepositoryIdFieldName, "r1")));
        Assert.Equal(realTime, (await scans.GetRealTimeScanForRepository("r1"))?.Id);
        // Both real-time scans use workflow "wf", even though their storages differ.
        Assert.Equal(2, (await scans.GetRealTimeScansForWorkflow("wf")).Count);
    }

    [Fact]
    public async Task Unknown_filter_fields_and_values_are_rejected()
    {
        var scans = (await RepositoryHost.ForNewTenantAsync()).Get<IScanAdvancedRepository>();

        // An unknown field name is rejected, and so is an unknown value for a known field.
        Assert.Throws<ScanAdvancedRepositoryException>(() => scans.CreateCustomFilter("Colour", "red"));
        Assert.Throws<ScanAdvancedRepositoryException>(() => scans.CreateCustomFilter(scans.ScanTypeFieldName, "Sometimes"));
    }

    [Fact]
    public async Task A_page_counts_every_match_and_carries_statistics_and_the_single_file_name()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var scans = host.Get<IScanAdvancedRepository>();
        await AddScan(host, "s1", "b-scan", 1, riskScore: 7);
        var direct = await AddScan(host, "s1", "a-scan", 2, protocol: nameof(ProtocolType.DirectFile), fileNames: "Report.PDF");
        await AddScan(host, "s1", "c-scan", 3, protocol: nameof(ProtocolType.DirectFile), fileNames: ["x.txt", "y.txt"]);

        // Sorting by name in ascending order with take 2 returns a-scan and b-scan. TotalCount
        // still counts all three matches.
        var page = await scans.GetScansPageByCustomFiltersWithStatistics(scans.CreateCustomFilter(scans.StorageIdFieldName, "s1"),
            skip: 0, take: 2, sortAscending: true, sortBy: "name");

        Assert.Equal(3, page.TotalCount);
        Assert.Equal(["a-scan", "b-scan"], page.Items.Select(s => s.Name));
        // a-scan has exactly one file, so its count is 1 and that file's name is reported.
        Assert.Equal((1, "Report.PDF"), (page.Items[0].DirectFileCount, page.Items[0].DirectFileSingleName));
        // a-scan has no statistics row, so the shared Default instance is returned, not a fresh
        // object.
        Assert.Same(ScanStatistics.Default, page.Items[0].Statistics);
        Assert.Equal(7, page.Items[1].Statistics.RiskScore);

        // The search matches the file name "Report.PDF" without regard to case.
        var searched = await scans.GetDirectFileScansPage("s1", 0, 10, search: "report");
        Assert.Equal(direct, Assert.Single(searched.Items).Id);
        Assert.Equal(1, searched.TotalCount);
        // c-scan has two files, so there is no single file name to report, and the value is null.
        Assert.Null((await scans.GetScansPageByCustomFiltersWithStatistics(scans.CreateCustomFilter(scans.StorageIdFieldName, "s1"),
            0, 10, search: "c-sc")).Items.Single().DirectFileSingleName);
    }

    [Fact]
    public async Task Latest_completed_scan_per_repository_is_ranked_by_risk()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var scans = host.Get<IScanAdvancedRepository>();
        // The r1 scans span three states. r1-old is completed but older than r1-new, and
        // r1-running has the latest start but is not completed.
        await AddScan(host, "s1", "r1-old", 1, repositoryId: "r1", riskScore: 9);
        var r1Latest = await AddScan(host, "s1", "r1-new", 5, repositoryId: "r1", riskScore: 2);
        await AddScan(host, "s1", "r1-running", 8, state: ScanningState.Running, repositoryId: "r1", riskScore: 1);
        var r2 = await AddScan(host, "s1", "r2", 2, repositoryId: "r2", riskScore: 5);
        // r3 has no statistics row and r4 is real-time, which is the excluded type. Neither
        // appears in the ranked result.
        await AddScan(host, "s1", "r3-no-statistics", 3, repositoryId: "r3");
        await AddScan(host, "s1", "r4-real-time", 4, ScanType.RealTime, repositoryId: "r4", riskScore: 8);

        var latest = await scans.GetLatestCompletedScanPerRepoWithStatistics("s1", Day, [ScanType.RealTime], 10);

        // The results are ranked by risk, highest first, so r2 with 5 comes before r1-new with 2.
        Assert.Equal([r2, r1Latest], latest.Select(s => s.Id));
        Assert.Equal([5, 2], latest.Select(s => s.Statistics.RiskScore));
        Assert.Equal(r1Latest, (await scans.GetLatestCompletedScanForReference("s1", "r1", "main"))?.Id);
        // This call takes a predicate with no statistics requirement. It returns the latest
        // on-demand scan of r1, r2 and r3, and leaves out the real-time r4.
        Assert.Equal(3, (await scans.GetLatestScanForRepositoryWithStatistics(s => s.StorageId == "s1" && s.ScanType == ScanType.OnDemand, default)).Count);
    }

    [Fact]
    public async Task Additional_properties_are_replaced_for_one_scan()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var scans = host.Get<IScanAdvancedRepository>();
        var id = await AddScan(host, "s1", "scan", 1, repositoryId: "r1");

        // The whole property set is replaced, and the call reports one updated row.
        Assert.Equal(1, await scans.UpdateScanAdditionalProperties(id, new AdditionalProperties { RepositoryId = "r9", TransmissionId = "t1" }));

        var stored = Assert.Single(await scans.GetScansByIds([id])).ScanExtProps;
        // RepositoryName was set before, but it comes back null because the new object does not
        // carry it.
        Assert.Equal(("r9", "t1", null), (stored.RepositoryId, stored.TransmissionId, stored.RepositoryName));
        // An unknown scan id updates nothing and returns 0. A null property set throws instead.
        Assert.Equal(0, await scans.UpdateScanAdditionalProperties(RepositoryHost.NewId(), new AdditionalProperties()));
        await Assert.ThrowsAsync<ArgumentNullException>(() => scans.UpdateScanAdditionalProperties(id, null!));
    }

    [Fact]
    public async Task Scans_are_found_by_id_and_by_type_and_repository()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var scans = host.Get<IScanRepository>();
        var first = await AddScan(host, "s1", "one", 1, ScanType.RealTime, repositoryId: "r1");
        var second = await AddScan(host, "s1", "two", 2, ScanType.RealTime, repositoryId: "r2");
        await AddScan(host, "s1", "three", 3, ScanType.RealTime, ScanningState.Running);
        await AddScan(host, "s1", "four", 4);

        Assert.Equal("one", (await scans.GetById(first, default))?.Name);
        // Type, storage and repository are matched together. Changing only the type to OnDemand
        // finds nothing for r2.
        Assert.Equal(second, (await scans.GetOneByScanTypeStorageAndRepositoryId("s1", ScanType.RealTime, "r2", default))?.Id);
        Assert.Null(await scans.GetOneByScanTypeStorageAndRepositoryId("s1", ScanType.OnDemand, "r2", default));
    }

    [Fact]
    public async Task Scan_statistics_are_kept_per_scan()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var statistics = host.Get<IScanStatisticsRepository>();
        var id = await AddScan(host, "s1", "scan", 1);

        await statistics.Create(new ScanStatistics { Id = id, TotalFiles = 3, AllowedLicenses = [], BlockedLicenses = [] }, default);
        var stored = await statistics.GetById(id, default);
        // The loaded entity is changed in place and then passed back to Update.
        stored!.InfectedFiles = 2;
        Assert.True(await statistics.Update(stored, default));

        Assert.Equal((3, 2), ((await statistics.GetById(id, default))!.TotalFiles, (await statistics.GetById(id, default))!.InfectedFiles));
        Assert.True(await statistics.Delete(id, default));
        Assert.Null(await statistics.GetById(id, default));
    }
}
