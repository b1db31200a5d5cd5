/*
 * Gives callers one entry point that records each transfer step in two places: the persistent log,
 * through the log writer, and the cached live status, through the status service. Each Log method
 * awaits the log writer first and then updates the status step. The other members forward directly
 * to the status service.
 */
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Services.Classes;

internal class CrossDomainTransferTracker(
    ICrossDomainLogWriter logWriter,
    ICrossDomainTransferStatusService statusService) : ICrossDomainTransferTracker
{
    public Task InitializeStatus(string transmissionId, CrossDomainTransferStatus status, CancellationToken cancellationToken = default)
        => statusService.InitializeStatus(transmissionId, status, cancellationToken);

    public async Task LogOngoing(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default)
    {
        await logWriter.LogOngoing(context, step, cancellationToken);
        // With the log writer shown, which swallows its own errors, this status update still runs
        // even when the log write fails.
        await statusService.UpdateStep(context.TransmissionId, step, CrossDomainLogStatus.Ongoing, cancellationToken: cancellationToken);
    }

    public async Task LogSuccess(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default)
    {
        await logWriter.LogSuccess(context, step, cancellationToken);
        await statusService.UpdateStep(context.TransmissionId, step, CrossDomainLogStatus.Successful, cancellationToken: cancellationToken);
    }

    public async Task LogFailure(CrossDomainLogContext context, CrossDomainLogStep step, string failureReason, Exception? exception = null, CancellationToken cancellationToken = default)
    {
        await logWriter.LogFailure(context, step, failureReason, exception, cancellationToken);
        // Only the failure reason reaches the cached status; the exception message is kept in the
        // persistent log alone.
        await statusService.UpdateStep(context.TransmissionId, step, CrossDomainLogStatus.Failed, failureReason, cancellationToken);
    }

    public Task UpdateChunksDone(string transmissionId, long chunksDone, CancellationToken cancellationToken = default)
        => statusService.UpdateChunksDone(transmissionId, chunksDone, cancellationToken);

    public Task UpdateCloneProgress(string transmissionId, long bytesDone, long bytesTotal, CancellationToken cancellationToken = default)
        => statusService.UpdateCloneProgress(transmissionId, bytesDone, bytesTotal, cancellationToken);

    public Task<CrossDomainTransferStatus?> GetStatus(string transmissionId, CancellationToken cancellationToken = default)
        => statusService.GetStatus(transmissionId, cancellationToken);
}
