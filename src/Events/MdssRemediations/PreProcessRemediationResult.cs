/*
 * Result of remediation pre-processing: Success is zero, then Error and Cancelled.
 */
namespace Mddso.Common.Events.MdssRemediations;

public enum PreProcessRemediationResult
{
    Success,
    Error,
    Cancelled
}
