/*
 * Holds the live status of a transfer, keyed by transmission id: InitializeStatus sets it, as the
 * download handler does before reconstruction, and the update methods then change its step, chunk
 * count and clone progress.
 */
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Services.Classes;

internal interface ICrossDomainTransferStatusService
{
    Task InitializeStatus(string transmissionId, CrossDomainTransferStatus status, CancellationToken cancellationToken = default);
    Task UpdateStep(string transmissionId, CrossDomainLogStep step, CrossDomainLogStatus stepStatus, string? error = null, CancellationToken cancellationToken = default);
    Task UpdateChunksDone(string transmissionId, long chunksDone, CancellationToken cancellationToken = default);
    Task UpdateCloneProgress(string transmissionId, long bytesDone, long bytesTotal, CancellationToken cancellationToken = default);
    /// <summary>
    /// Can return null for an id.
    /// </summary>
    Task<CrossDomainTransferStatus?> GetStatus(string transmissionId, CancellationToken cancellationToken = default);
}
