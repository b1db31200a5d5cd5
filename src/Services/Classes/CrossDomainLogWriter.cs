/*
 * Records each step of a cross-domain transmission in a persistent log store, keyed by
 * transmission id. The three public methods each pick a status and hand off to LogStep. LogStep
 * first tries to update the entry for the transmission, and creates a new one only when nothing
 * was updated and the context carries a StorageId. Any exception inside LogStep is caught and
 * logged as a warning, so callers never see a failure from this writer.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;

namespace Mddso.Common.Services.Classes;

internal class CrossDomainLogWriter(
    ICrossDomainLogRepository crossDomainLogRepository,
    ILogger<CrossDomainLogWriter> logger) : ICrossDomainLogWriter
{
    public Task LogOngoing(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default)
        => LogStep(context, step, CrossDomainLogStatus.Ongoing, null, cancellationToken);

    public Task LogSuccess(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default)
        => LogStep(context, step, CrossDomainLogStatus.Successful, null, cancellationToken);

    public Task LogFailure(CrossDomainLogContext context, CrossDomainLogStep step, string failureReason, Exception? exception = null, CancellationToken cancellationToken = default)
    {
        // With reason "Upload failed" and an exception whose message is "Timeout", the stored text
        // is "Upload failed: Timeout"; without an exception only the reason is stored.
        var errorMessage = exception != null ? $"{failureReason}: {exception.Message}" : failureReason;
        return LogStep(context, step, CrossDomainLogStatus.Failed, errorMessage, cancellationToken);
    }

    private async Task LogStep(CrossDomainLogContext context, CrossDomainLogStep step, CrossDomainLogStatus status, string? errorMessage, CancellationToken cancellationToken)
    {
        // A cancelled token also surfaces as an exception here, and it is swallowed and logged
        // like any other failure instead of propagating.
        try
        {
            // A false result means no entry for this transmission was updated, which leads to the
            // create path below.
            var updated = await crossDomainLogRepository.UpdateStep(context.TransmissionId, step, status, errorMessage, cancellationToken);

            if (updated)
                return;

            // A new entry cannot be created without a StorageId, so the step is dropped with only
            // a warning.
            if (context.StorageId is null)
            {
                logger.LogWarning("No cross-domain log entry found for transmission '{TransmissionId}' and no StorageId available to create one. Step {Step} will not be recorded.",
                    context.TransmissionId, step);
                return;
            }

            var newLog = new CrossDomainLog
            {
                Id = Guid.NewGuid().ToString(),
                Step = step,
                Status = status,
                Timestamp = DateTime.UtcNow,
                TransmissionId = context.TransmissionId,
                StorageId = context.StorageId,
                StorageName = context.StorageName,
                LowsideRepositoryName = context.RepositoryName,
                Reference = context.Reference,
                ExceptionMessage = errorMessage
            };

            await crossDomainLogRepository.Create(newLog, cancellationToken);
        }
        catch (Exception ex)
        {
            // Logging must never break the main flow
            logger.LogWarning(ex, "Failed to write cross-domain log for step {Step}, transmission '{TransmissionId}'.",
                step, context.TransmissionId);
        }
    }
}
