/*
 * Checks that FileHelper splits a scan's files into pages of a given size, each with its start
 * index and its own fetch task. It also checks that RemediationHelper, built on that helper,
 * gathers every file of the scan with or without scan results.
 */
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Helpers;
using Mddso.Common.Helpers.Files;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Mddso.Common.Tests.Data.Repositories;

public class FileHelperTests
{
    [Fact]
    public async Task A_scans_files_are_fetched_page_by_page_by_the_helpers()
    {
        TenantProvider.SetCurrentTenant("helper-tenant");
        var services = await DataServices.CreateAsync();
        var files = services.GetRequiredService<IFileRepository>();
        var scanId = Guid.NewGuid().ToString();
        var start = DateTime.UtcNow.AddHours(-1);
        foreach (var name in new[] { "1.txt", "2.txt", "3.txt" })
        {
            // The assignment moves start forward each time, so each file is discovered one minute
            // after the previous one and the order is 1, 2, 3.
            await files.AddFile(FileRepositoryTests.NewFile(scanId, name, start = start.AddMinutes(1)));
        }

        var fileHelper = new FileHelper(services.GetRequiredService<IFileAdvancedRepository>(), files);
        // Three files in pages of 2 give two pages, starting at 0 and 2. Their fetch tasks
        // together return the files in discovery order.
        var pages = await fileHelper.GetFileBatchTasks(scanId, 2, CancellationToken.None);
        Assert.Equal([0, 2], pages.Select(p => p.StartIndex));
        Assert.Equal(["1.txt", "2.txt", "3.txt"], (await Task.WhenAll(pages.Select(p => p.FileFetchTask))).SelectMany(p => p).Select(f => f.Name));

        var remediation = new RemediationHelper<FileHelperTests>(NullLogger<FileHelperTests>.Instance, files, fileHelper);
        Assert.Equal(["1.txt", "2.txt", "3.txt"], (await remediation.FetchAllFiles(scanId, CancellationToken.None)).Select(f => f.Name));
        Assert.Equal(3, (await remediation.FetchAllFilesWithScanResult(scanId, CancellationToken.None)).Count);
    }
}
