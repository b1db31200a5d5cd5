/*
 * Checks that ComputeHashAndExtract copies a zip entry's stream to its PathOnDisk, stores the
 * digest for the chosen algorithm and marks the entry Completed. It also checks that it refuses to
 * overwrite an existing file and leaves the entry untouched. Entry wraps a new three-byte stream
 * on each call, as one extraction consumes it.
 */
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.Archive;

public class FileHashHelperTests
{
    [Fact]
    public async Task An_entry_is_written_to_disk_and_hashed_with_sha1_sha256_and_md5_to_the_known_digests()
    {
        var hashHelper = (await ArchiveServices.SharedAsync()).GetRequiredService<IFileHashHelper>();

        // Each algorithm gets its own entry and file name, since extracting again to the same path
        // would throw.
        async Task<string> Extract(HashingAlgorithm algorithm)
        {
            var entry = Entry(Path.Combine(TestEnvironment.ObjectDataRoot, $"{Guid.NewGuid()}.txt"));
            await hashHelper.ComputeHashAndExtract(entry, algorithm);
            Assert.Equal(ExtractionStatus.Completed, entry.Status);
            Assert.Equal("abc", await File.ReadAllTextAsync(entry.PathOnDisk));
            return entry.Hash!;
        }

        // The expected values are the standard SHA-1, SHA-256 and MD5 digests of the three bytes
        // "abc".
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", await Extract(HashingAlgorithm.SHA1));
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", await Extract(HashingAlgorithm.SHA256));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", await Extract(HashingAlgorithm.MD5));
    }

    [Fact]
    public async Task An_existing_file_is_never_overwritten_and_the_entry_keeps_its_state()
    {
        var hashHelper = (await ArchiveServices.SharedAsync()).GetRequiredService<IFileHashHelper>();
        var path = Path.Combine(TestEnvironment.ObjectDataRoot, $"{Guid.NewGuid()}.txt");
        await File.WriteAllTextAsync(path, "kept");
        var entry = Entry(path);

        // With no algorithm given, the call uses its default.
        await Assert.ThrowsAsync<FileProcessingException>(() => hashHelper.ComputeHashAndExtract(entry));

        Assert.Equal("kept", await File.ReadAllTextAsync(path));
        // The failure leaves status and hash as they were.
        Assert.Equal(ExtractionStatus.NotExtracted, entry.Status);
        Assert.Null(entry.Hash);
    }

    private static ZipFileInArchive Entry(string pathOnDisk) => new()
    {
        ArchiveId = Guid.NewGuid(), FileName = "abc.txt", FilePath = "/abc.txt", FileSize = 3, PathOnDisk = pathOnDisk,
        ZipFileStream = new MemoryStream("abc"u8.ToArray()), Status = ExtractionStatus.NotExtracted
    };
}
