/*
 * Records cross-domain transfer steps as ongoing, succeeded or failed.
 */
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Internal, unlike ICrossDomainTransferTracker, which exposes the same three methods.
/// </summary>
internal interface ICrossDomainLogWriter
{
    Task LogOngoing(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default);
    Task LogSuccess(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default);
    /// <summary>
    /// Failure takes a reason and, optionally, the exception behind it.
    /// </summary>
    Task LogFailure(CrossDomainLogContext context, CrossDomainLogStep step, string failureReason, Exception? exception = null, CancellationToken cancellationToken = default);
}
