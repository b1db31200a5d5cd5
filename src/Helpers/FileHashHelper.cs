/*
 * Copies an archive entry's stream to a new file on disk while hashing the same bytes, then stores
 * the lowercase hex digest on the entry and marks it completed. It can also hash any stream on its
 * own. ComputeHashAndExtract hands the copy-and-hash loop to CalculateHashAndExtract. Both hashing
 * paths get their algorithm object from InstantiateHasher and borrow a pooled buffer, which they
 * return in a finally block.
 */
using System.Buffers;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Mddso.Common.Interfaces;
using Mddso.Common.Models;

namespace Mddso.Common.Helpers;

public class FileHashHelper(ILogger<FileHashHelper> logger) : IFileHashHelper
{
    /// <summary>
    /// 131072 bytes, used both as the size of each read and as the FileStream's internal buffer
    /// size.
    /// </summary>
    private const int HashBufferSize = 1024 * 128;

    public async Task ComputeHashAndExtract(FileInArchive fileInArchive, HashingAlgorithm hashAlgorithm = HashingAlgorithm.SHA256,
        CancellationToken cancellationToken = default)
    {
        var fileHash = await CalculateHashAndExtract(fileInArchive, hashAlgorithm, cancellationToken);
        logger.LogDebug("Computed {HashAlgorithm} hash for file {FilePath}/{FileName} is {FileHash}.",
            hashAlgorithm.ToString(), fileInArchive.FilePath,
            fileInArchive.FileName, fileHash);

        // Hash and Status are set only after extraction succeeds; a FileProcessingException from
        // the helper leaves both unchanged.
        fileInArchive.Hash = fileHash;
        fileInArchive.Status = ExtractionStatus.Completed;
    }

    public async Task<string> ComputeHashForStream(Stream stream, HashingAlgorithm hashAlgorithm, CancellationToken cancellationToken = default)
    {
        // Created before the try, so an unsupported algorithm throws NotSupportedException to the
        // caller instead of returning an empty string.
        using var hasher = InstantiateHasher(hashAlgorithm);
        var buffer = ArrayPool<byte>.Shared.Rent(HashBufferSize);
        try
        {
            return Convert.ToHexStringLower(
                await hasher.ComputeHashAsync(stream, cancellationToken)
            );
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to calculate hash {HashType} for a {StreamType} stream", hashAlgorithm,
                stream.GetType());
            // A failure is reported as an empty string, not as an exception, so callers must check
            // for it.
            return string.Empty;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    private async Task<string> CalculateHashAndExtract(FileInArchive fileInArchive,
        HashingAlgorithm hashAlgorithm,
        CancellationToken cancellationToken)
    {
        using var hasher = InstantiateHasher(hashAlgorithm);
        var buffer = ArrayPool<byte>.Shared.Rent(HashBufferSize);
        try
        {
            // CreateNew throws if PathOnDisk already exists; that error is caught below and
            // surfaces as FileProcessingException.
            await using var file =
                new FileStream(fileInArchive.PathOnDisk, FileMode.CreateNew, FileAccess.Write, FileShare.None,
                    HashBufferSize);
            while (true)
            {
                // Rent may return a larger array, so each read is limited to HashBufferSize bytes.
                var bytesRead =
                    await fileInArchive.FileStream.ReadAsync(buffer.AsMemory(0, HashBufferSize),
                        cancellationToken);
                if (bytesRead == 0)
                {
                    break;
                }

                // we can do two things at the same time
                await file.WriteAsync(buffer.AsMemory(0, bytesRead), cancellationToken);
                // Only the first bytesRead bytes are hashed, matching what was written; a null
                // output buffer means no transformed copy is kept.
                hasher.TransformBlock(buffer, 0, bytesRead, null, 0);

                cancellationToken.ThrowIfCancellationRequested();
            }

            // final block
            hasher.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

            var hash = hasher.Hash;

            if (hash == null || hash.Length == 0)
            {
                throw new FileProcessingException("Failed to calculate file hash for " +
                                                  fileInArchive.PathOnDisk +
                                                  "!");
            }

            return Convert.ToHexStringLower(hash);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to calculate and extract {FilePathOnDisk}", fileInArchive.PathOnDisk);
            throw new FileProcessingException("Could not calculate hash of file " + fileInArchive.PathOnDisk);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    private static HashAlgorithm InstantiateHasher(HashingAlgorithm hashAlgorithm)
    {
        return hashAlgorithm switch
        {
            HashingAlgorithm.SHA1 => SHA1.Create(),
            HashingAlgorithm.SHA256 => SHA256.Create(),
            HashingAlgorithm.MD5 => MD5.Create(),
            _ => throw new NotSupportedException($"Hash algorithm {hashAlgorithm} is not supported.")
        };
    }
}
