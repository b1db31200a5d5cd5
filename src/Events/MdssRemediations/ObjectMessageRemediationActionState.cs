/*
 * Remediation action states with explicit values: NotApplied 0, Applied 1, CannotBeApplied 3,
 * Error 4.
 */
namespace Mddso.Common.Events.MdssRemediations;

public enum ObjectMessageRemediationActionState
{
    NotApplied,
    Applied,
    CannotBeApplied = 3,
    Error = 4
}
