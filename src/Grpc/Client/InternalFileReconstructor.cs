/*
 * Rebuilds a downloaded file from a stream of framed chunks. Each frame carries a SHA-256 digest
 * at byte 12, followed by the payload. The payload is hashed and compared with that digest, then
 * appended to an output file in the target directory named after the reported file name. Chunk
 * counts go to the transfer tracker whenever the throttle allows, once more at the end, and then a
 * Verified success entry is written. Any exception records a Verified failure and is rethrown.
 */
using System.Buffers;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Mddso.Common.Classes;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Classes;
using mddso.common.grpc;

namespace Mddso.Common.Grpc.Client;

public sealed class InternalFileReconstructor: IInternalFileReconstructor
{
    #region Constants
    
    /// <summary>
    /// Frame layout is 12 leading bytes, then a 32-byte digest, so the payload starts at byte 44; a
    /// 44-byte frame passes with an empty payload.
    /// </summary>
    private const int PayloadOffset = 12 + SHA256.HashSizeInBytes;
    #endregion
    
    #region Constructor 
    private readonly ICrossDomainTransferTracker _transferTracker;
    private readonly ILogger<InternalFileReconstructor> _logger;
    public  InternalFileReconstructor(ICrossDomainTransferTracker transferTracker,
        ILogger<InternalFileReconstructor> logger)
    {
        _transferTracker = transferTracker;
        _logger = logger;
    }
    #endregion

    #region Public Methods
    public async Task<string> ReconstructAsync(
        InternalFileDownloadStream downloadStream,
        string transmissionId,
        string outputDirectory,
        CancellationToken cancellationToken = default)
    {
        var fileInfo = downloadStream.FileInfo;
        // GetFileName drops directory parts, so a reported name of "../x/report.bin" is written as
        // "report.bin" directly inside outputDirectory.
        var outputPath = Path.Combine(outputDirectory, Path.GetFileName(fileInfo.FileName));

        var logContext = new CrossDomainLogContext { TransmissionId = transmissionId };

        try
        {
            // FileMode.Create truncates any existing file of that name, and FileShare.None keeps
            // other openers out until disposal.
            await using var outputStream = new FileStream(
                outputPath,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None);

            // Writes go sequentially from position 0 and chunk.Sequence appears only in error
            // messages, so payload placement follows arrival order.
            outputStream.SetLength(fileInfo.FileSize);

            var chunksProcessed = 0L;
            var heartbeatThrottle = new HeartbeatThrottle();

            await foreach (var chunk in downloadStream.Chunks.WithCancellation(cancellationToken))
            {
                var frame = chunk.ByteBuffer.Memory;
                // Checked before slicing so an undersized frame fails with its sequence number
                // instead of a bare range exception.
                if (frame.Length < PayloadOffset)
                {
                    throw new InvalidOperationException(
                        $"Chunk {chunk.Sequence} is undersized. Expected at least {PayloadOffset} bytes, got {frame.Length}.");
                }

                var expectedChecksum = frame.Slice(12, SHA256.HashSizeInBytes);
                var encryptedPayload = frame[PayloadOffset..];

                // The hash covers only the payload, not the 12 leading bytes or the digest itself.
                var computedHash = SHA256.HashData(encryptedPayload.Span);
                if (!expectedChecksum.Span.SequenceEqual(computedHash))
                {
                    throw new InvalidOperationException($"Checksum mismatch for chunk {chunk.Sequence}.");
                }

                await outputStream.WriteAsync(encryptedPayload, cancellationToken);

                chunksProcessed++;

                if (heartbeatThrottle.ShouldUpdate())
                {
                    await _transferTracker.UpdateChunksDone(transmissionId, chunksProcessed);
                }
            }

            // Final heartbeat to record the exact number of chunks reconstructed
            await _transferTracker.UpdateChunksDone(transmissionId, chunksProcessed);

            await _transferTracker.LogSuccess(logContext, CrossDomainLogStep.Verified);

            _logger.LogInformation(
                "Bundle reconstructed for transmission {TransmissionId}. Output: {OutputPath}",
                transmissionId,
                outputPath);

            return outputPath;
        }
        catch (Exception ex)
        {
            // Failure uses the same Verified step as success, and the bare throw preserves the
            // original stack.
            await _transferTracker.LogFailure(
                logContext,
                CrossDomainLogStep.Verified,
                "Bundle reconstruction failed",
                ex);

            throw;
        }
    }
    #endregion
}
