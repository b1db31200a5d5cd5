/*
 * Hashes archive entries and plain streams; ComputeHashAndExtract defaults to SHA256.
 */
using Mddso.Common.Models;

namespace Mddso.Common.Helpers;

public interface IFileHashHelper
{
    Task ComputeHashAndExtract(FileInArchive fileInArchive, HashingAlgorithm hashAlgorithm = HashingAlgorithm.SHA256,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the stream's hash, in the chosen algorithm, as a string.
    /// </summary>
    Task<string> ComputeHashForStream(Stream stream, HashingAlgorithm hashAlgorithm, CancellationToken cancellationToken = default);
}
