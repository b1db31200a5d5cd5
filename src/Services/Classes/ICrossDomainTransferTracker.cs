/*
 * Combines the live transfer status with the step log behind one public interface, which both the
 * bundle download handler and the reconstructor use.
 */
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Public because the public InternalFileReconstructor takes it.
/// </summary>
public interface ICrossDomainTransferTracker
{
    Task InitializeStatus(string transmissionId, CrossDomainTransferStatus status, CancellationToken cancellationToken = default);
    Task LogOngoing(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default);
    Task LogSuccess(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default);
    /// <summary>
    /// The download handler passes CancellationToken.None here, so recording a failure does not
    /// stop when the request is cancelled.
    /// </summary>
    Task LogFailure(CrossDomainLogContext context, CrossDomainLogStep step, string failureReason, Exception? exception = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a running count of chunks; the download handler first seeds the total and a zero count
    /// through InitializeStatus.
    /// </summary>
    Task UpdateChunksDone(string transmissionId, long chunksDone, CancellationToken cancellationToken = default);
    Task UpdateCloneProgress(string transmissionId, long bytesDone, long bytesTotal, CancellationToken cancellationToken = default);
    Task<CrossDomainTransferStatus?> GetStatus(string transmissionId, CancellationToken cancellationToken = default);
}
