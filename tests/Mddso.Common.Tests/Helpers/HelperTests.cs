/*
 * Tests helper routines for choosing a default container tag, encoding repository IDs, joining
 * report URLs, parsing UTC dates, searching and paging references, and paging a scan's files. Most
 * tests call static helpers with literal inputs. The two file tests need data: one writes more
 * than ten thousand rows into a real files database and fetches them back through FileHelper and
 * RemediationHelper. The other gives RemediationHelper a DispatchProxy repository whose count and
 * list answers disagree.
 */
using System.Reflection;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Helpers;
using Mddso.Common.Helpers.Containers;
using Mddso.Common.Helpers.Files;
using Mddso.Common.Models.Pagination;
using Mddso.Common.Tests.Data;
using Mddso.Common.Tests.Data.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Mddso.Common.Tests.Helpers;

public class HelperTests
{
    [Fact]
    public void Default_tag_is_latest_when_present()
    {
        // " latest " with spaces still yields "latest", so tags are trimmed before comparing and
        // "latest" outranks every version.
        Assert.Equal("latest", ContainersDefaultTagHelper.GetDefaultTag(["1.2.0", " latest ", "2.0.0"]));
    }

    [Fact]
    public void Default_tag_is_the_highest_semver_release_otherwise()
    {
        // The result keeps its "v" prefix as written, and 1.10 beats 1.9 because versions compare
        // numerically rather than as text.
        Assert.Equal("v1.10.0", ContainersDefaultTagHelper.GetDefaultTag(["1.9.0", "v1.10.0", "1.10.0-rc.1", "nightly", "01.2.3"]));
        // With no parsable version in the list, or no list at all, the answer is null.
        Assert.Null(ContainersDefaultTagHelper.GetDefaultTag(["nightly", "edge"]));
        Assert.Null(ContainersDefaultTagHelper.GetDefaultTag(null));
    }

    [Fact]
    public void Repository_id_round_trips_and_keeps_slashes_of_the_identifier()
    {
        // The ID is Base64 of connection and identifier joined by a slash.
        var id = MetadataHelper.GenerateRepositoryId("conn", "group/repo");

        Assert.Equal(Convert.ToBase64String("conn/group/repo"u8.ToArray()), id);
        // Only the first slash splits the decoded text, so "conn/group/repo" gives back
        // "group/repo".
        Assert.Equal("group/repo", MetadataHelper.GetRepoNativeId(id));
        // Decoded text without any slash throws ArgumentException, and an empty connection ID
        // throws ArgumentNullException.
        Assert.Throws<ArgumentException>(() => MetadataHelper.GetRepoNativeId(Convert.ToBase64String("noslash"u8.ToArray())));
        Assert.Throws<ArgumentNullException>(() => MetadataHelper.GenerateRepositoryId("", "repo"));
    }

    [Fact]
    public void Report_url_joins_the_product_address_and_scan_id()
    {
        Assert.Equal("https://core.example/reports/abc", MetadataHelper.GetScanReportUrl("https://core.example/", "abc"));
    }

    [Fact]
    public void Utc_dates_parse_in_iso_and_rfc1123_forms_only()
    {
        var iso = DateTimeParserHelper.TryParseUtcDate("2024-03-05T10:20:30.123Z");
        var rfc = DateTimeParserHelper.TryParseUtcDate("Sun, 06 Nov 1994 08:49:37 GMT");

        Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30, 123, DateTimeKind.Utc), iso);
        Assert.Equal(DateTimeKind.Utc, iso!.Value.Kind);
        Assert.Equal(new DateTime(1994, 11, 6, 8, 49, 37, DateTimeKind.Utc), rfc);
        // An ISO time without a zone designator returns null, as does a blank string.
        Assert.Null(DateTimeParserHelper.TryParseUtcDate("2024-03-05T10:20:30"));
        Assert.Null(DateTimeParserHelper.TryParseUtcDate(" "));
    }

    [Fact]
    public void References_are_filtered_case_insensitively_then_paged_with_the_filtered_total()
    {
        string[] references = ["main", "release/1.0", "dev", "Release/2.0", "release/3.0"];

        // "RELEASE" matches three references regardless of case (release/1.0, Release/2.0,
        // release/3.0), and the page requested holds only the third.
        var result = ReferenceSearchHelper.SearchAndPaginate(references, "RELEASE", new Pagination(2, 2));

        Assert.Equal(["release/3.0"], result.Page);
        // Total counts the filtered matches (3), not all five references.
        Assert.Equal(3u, result.Total);
        // A null query filters nothing, so Total is all five.
        Assert.Equal(5u, ReferenceSearchHelper.SearchAndPaginate(references, null, new Pagination(2)).Total);
    }

    [Fact]
    public async Task Every_file_of_a_scan_past_ten_thousand_is_paged_and_fetched()
    {
        TenantProvider.SetCurrentTenant("large-scan-tenant");
        var services = await DataServices.CreateAsync();
        var scanId = Guid.NewGuid().ToString();
        await using (var context = await services.GetRequiredService<IDbContextFactory<FilesDbContext>>().CreateDbContextAsync())
        {
            // 10101 files, one past 10100, each created a second before the previous one.
            context.Files.AddRange(Enumerable.Range(0, 10101).Select(i => FileRepositoryTests.NewFile(scanId, $"{i}.txt", DateTime.UtcNow.AddSeconds(-i))));
            await context.SaveChangesAsync();
        }

        var files = services.GetRequiredService<IFileRepository>();
        var fileHelper = new FileHelper(services.GetRequiredService<IFileAdvancedRepository>(), files);
        // Two batches are expected, the second starting at 10100, so the last file falls into a
        // batch of its own.
        Assert.Equal([0, 10100], (await fileHelper.GetFileBatchTasks(scanId, 10100, default)).Select(p => p.StartIndex));
        Assert.Equal(10101, (await new RemediationHelper<HelperTests>(NullLogger<HelperTests>.Instance, files, fileHelper).FetchAllFiles(scanId, default)).Count);
    }

    [Fact]
    public async Task Fetching_all_files_ends_when_the_counted_files_are_gone_before_their_page()
    {
        var helper = new RemediationHelper<HelperTests>(NullLogger<HelperTests>.Instance, DispatchProxy.Create<IFileRepository, RemovedFiles>(), null!);

        // Task.Run with a ten-second WaitAsync turns a fetch loop that never ends into a test
        // failure instead of a hang.
        Assert.Empty(await Task.Run(() => helper.FetchAllFiles("scan-1", default)).WaitAsync(TimeSpan.FromSeconds(10)));
    }

    /// <summary>A scan whose counted file is removed before any page is read.</summary>
    public class RemovedFiles : DispatchProxy
    {
        /// <summary>
        /// Every method returning Task&lt;long&gt; answers a count of 1, and every other method
        /// answers an empty file sequence.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.ReturnType == typeof(Task<long>) ? Task.FromResult(1L) : Task.FromResult(Enumerable.Empty<jalridex.mdss.database.common.File>());
    }
}
