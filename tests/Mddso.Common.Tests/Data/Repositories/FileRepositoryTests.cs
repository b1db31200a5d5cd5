/*
 * Exercises the file repository over the test database. It covers adding, counting, paging in
 * discovery order and deleting files, iterating pages when discovery times tie, conditional
 * progress updates, loading versions, and dropping old monthly partitions of the files table.
 * NewFile builds a full row for a scan, so each test sets only the fields it needs. A second class
 * checks ObjectFileCachedProvider over the same repository, reading through its cache until an
 * entry is invalidated. Each test sets its own tenant and uses the one shared DataServices
 * container.
 */
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Tests.Data.Repositories;

public class FileRepositoryTests
{
    /// <summary>
    /// Fills every column the tests rely on. StorageId is derived from the scan id and Hash is
    /// random, and the discovered time also sets Created and LastModified.
    /// </summary>
    internal static File NewFile(string scanId, string name, DateTime discovered, ProcessingState state = ProcessingState.Processed,
        string? scanResultId = null) => new()
    {
        Id = Guid.NewGuid().ToString(), ScanCompletedTime = DateTime.UtcNow, ScanId = scanId, StorageId = "storage-" + scanId,
        Name = name, Path = "/data/" + name, PathForDisplay = name, Hash = Guid.NewGuid().ToString("N"), Size = 10, DiscoveryStarted = discovered,
        ProcessingState = state, ScanResultId = scanResultId, Created = discovered, LastModified = discovered
    };

    [Fact]
    public async Task Files_of_a_scan_are_added_counted_paged_in_discovery_order_and_deleted()
    {
        TenantProvider.SetCurrentTenant("files-tenant");
        var services = await DataServices.CreateAsync();
        var files = services.GetRequiredService<IFileRepository>();
        var scanId = Guid.NewGuid().ToString();
        var start = DateTime.UtcNow.AddMinutes(-10);
        await files.AddFile(NewFile(scanId, "b.txt", start.AddMinutes(2)));
        await files.AddFile(NewFile(scanId, "a.txt", start.AddMinutes(1)));
        // c.txt is the only file that is not Processed. AnyPendingFiles is true while it exists
        // and false once the scan's files are deleted.
        await files.AddFile(NewFile(scanId, "c.txt", start.AddMinutes(3), ProcessingState.Available));
        var filter = new CustomFileFilter { ScanIdFilter = [scanId] };

        Assert.Equal(3, await files.GetTotalFilesCount(filter, false));
        // Page index 1 with size 1 skips the first file in discovery order (a, b, c), so the
        // single result is b.txt even though b was added first.
        var page = await files.GetAllPagedFilteredAndSorted(new FileEnumerationFilter(1, 1, filter, new CustomFileSort(null, null)));
        Assert.Equal("b.txt", Assert.Single(page).Name);
        Assert.True(await files.AnyPendingFiles(scanId));

        // DeletePaginated returns true when it removed rows and false when nothing matched, as the
        // repeat call below shows.
        Assert.True(await files.DeletePaginated(f => f.ScanId == scanId, scanId));
        Assert.Equal(0, await files.GetTotalFilesCount(filter, false));
        Assert.False(await files.AnyPendingFiles(scanId));
        Assert.False(await files.DeletePaginated(f => f.ScanId == scanId, scanId));
    }

    [Fact]
    public async Task Files_sharing_a_discovery_time_across_a_page_boundary_are_all_iterated_and_reprocessed()
    {
        TenantProvider.SetCurrentTenant("cursor-tenant");
        var files = (await DataServices.CreateAsync()).GetRequiredService<IFileRepository>();
        var scanId = Guid.NewGuid().ToString();
        // All three files share one discovery time. With pages of two, rows at the page boundary
        // have equal sort times and could otherwise be skipped or read twice.
        var discovered = DateTime.UtcNow.AddMinutes(-5);
        foreach (var name in new[] { "a.txt", "b.txt", "c.txt" })
        {
            var file = NewFile(scanId, name, discovered, ProcessingState.Failed);
            // Each file is Failed with a retry count of zero, and the reprocess query is expected
            // to return all three across its pages.
            file.ProcessingRetryCount = 0;
            await files.AddFile(file);
        }

        var filter = new FileEnumerationFilter(0, 2, new CustomFileFilter { ScanIdFilter = [scanId] }, new CustomFileSort(null, null));
        // Three rows in pages of two should add up to 3, a page of 2 and a page of 1.
        Assert.Equal(3, (await files.GetPaginatedFilesIteration(filter).ToListAsync()).Sum(page => page.Count()));
        Assert.Equal(3, (await files.GetFailedFilesPaginatedForReprocess(scanId, 2).ToListAsync()).Sum(page => page.Count()));
    }

    [Fact]
    public async Task Upload_progress_is_set_only_while_below_100()
    {
        TenantProvider.SetCurrentTenant("progress-tenant");
        var files = (await DataServices.CreateAsync()).GetRequiredService<IFileRepository>();
        var uploading = NewFile(Guid.NewGuid().ToString(), "uploading.txt", DateTime.UtcNow);
        uploading.ProgressUpload = 10;
        var uploaded = NewFile(uploading.ScanId, "uploaded.txt", DateTime.UtcNow);
        uploaded.ProgressUpload = 100;
        await files.AddFile(uploading);
        await files.AddFile(uploaded);

        // 10 is below 100, so the update applies and returns true. The file already at 100 is left
        // as it is and false is returned.
        Assert.True(await files.UpdateProgressUploadIfLessThan100(uploading.Id, 40));
        Assert.False(await files.UpdateProgressUploadIfLessThan100(uploaded.Id, 40));
        Assert.Equal((40, 100), ((await files.GetById(uploading.Id))!.ProgressUpload, (await files.GetById(uploaded.Id))!.ProgressUpload));
    }

    [Fact]
    public async Task A_file_is_read_with_its_versions()
    {
        TenantProvider.SetCurrentTenant("versions-tenant");
        var files = (await DataServices.CreateAsync()).GetRequiredService<IFileRepository>();
        var file = NewFile(Guid.NewGuid().ToString(), "versioned.txt", DateTime.UtcNow);
        file.Versions = [new FileVersion { Id = Guid.NewGuid().ToString(), ScanCompletedTime = DateTime.UtcNow, ObjectIdentityHash = "h" }];
        await files.AddFile(file);

        Assert.Equal("h", Assert.Single((await files.GetByIdWithFileVersions(file.Id))!.Versions).ObjectIdentityHash);
    }

    [Fact]
    public async Task Only_empty_monthly_partitions_older_than_the_date_are_dropped()
    {
        TenantProvider.SetCurrentTenant("partition-tenant");
        var services = await DataServices.CreateAsync();
        // Raw SQL creates three monthly partitions of the files table for January to March 1999.
        // The connection string comes from the same environment variable the data services read.
        await using (var connection = new NpgsqlConnection(Environment.GetEnvironmentVariable(DataSourceBuilder.ConnectionStringVariable)))
        {
            await connection.OpenAsync();
            foreach (var month in new[] { "01", "02", "03" })
            {
                // Each range ends on the first of the next month: 01 → 02, 02 → 03, 03 → 04.
                var next = month == "03" ? "04" : "0" + (int.Parse(month) + 1);
                await using var create = new NpgsqlCommand(
                    $"CREATE TABLE files_1999_{month} PARTITION OF files FOR VALUES FROM ('1999-{month}-01') TO ('1999-{next}-01')", connection);
                await create.ExecuteNonQueryAsync();
            }
        }

        var files = services.GetRequiredService<IFileRepository>();
        var kept = NewFile("old-scan", "kept.txt", DateTime.UtcNow);
        // Its ScanCompletedTime falls in February 1999, which puts the row in files_1999_02.
        kept.ScanCompletedTime = new DateTime(1999, 2, 10, 0, 0, 0, DateTimeKind.Utc);
        await files.AddFile(kept);

        // March ends after the date, February holds a row, January is empty and old.
        Assert.Equal(1, await files.DropEmptyOldPartitions(new DateTime(1999, 3, 15, 0, 0, 0, DateTimeKind.Utc)));

        await using var context = await services.GetRequiredService<IDbContextFactory<FilesDbContext>>().CreateDbContextAsync();
        // Lists the child tables of files from the PostgreSQL catalog. Only the January 1999
        // partition is expected to be gone.
        var left = await context.Database.SqlQueryRaw<string>(
            "SELECT c.relname AS \"Value\" FROM pg_inherits i JOIN pg_class c ON c.oid = i.inhrelid JOIN pg_class p ON p.oid = i.inhparent WHERE p.relname = 'files'").ToListAsync();
        Assert.Equal(["files_0001_01", "files_1999_02", "files_1999_03"], left.Order());
    }
}

/// <summary>
/// Reads files through ObjectFileCachedProvider, built on the real file repository and a cache from
/// CacheServiceFactory.
/// </summary>
public class ObjectFileCachedProviderTests
{
    [Fact]
    public async Task A_file_is_read_through_the_cache_until_its_entry_is_invalidated()
    {
        TenantProvider.SetCurrentTenant("cached-files");
        var services = await DataServices.CreateAsync();
        var files = services.GetRequiredService<IFileRepository>();
        var provider = new Mddso.Common.Providers.ObjectFileCachedProvider(files,
            new jalridex.mdss.caching.CacheServiceFactory(new jalridex.mdss.caching.CacheServiceRetryPolicy()));
        var file = FileRepositoryTests.NewFile(Guid.NewGuid().ToString(), "cached.txt", DateTime.UtcNow);
        await files.AddFile(file);

        Assert.Equal("cached.txt", (await provider.GetById(file.Id, CancellationToken.None)).Name);
        // The row is deleted through the repository, not the provider, yet the next read still
        // returns the cached file.
        await files.DeletePaginated(f => f.Id == file.Id, file.ScanId);
        Assert.Equal("cached.txt", (await provider.GetById(file.Id, CancellationToken.None)).Name);

        // InvalidateEntry returns true when it removed an entry. The next read then returns null
        // because the row is gone, and a second invalidation returns false.
        Assert.True(await provider.InvalidateEntry(file.Id, CancellationToken.None));
        Assert.Null(await provider.GetById(file.Id, CancellationToken.None));
        Assert.False(await provider.InvalidateEntry(file.Id, CancellationToken.None));
    }
}
