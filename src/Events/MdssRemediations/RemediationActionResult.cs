/*
 * Remediation outcome where the error is required but the result may be null.
 */
namespace Mddso.Common.Events.MdssRemediations;

public sealed class RemediationActionResult
{
    public RemediationResult? RemediationResult { get; init; }
    public required RemediationError RemediationError { get; init; }
}
