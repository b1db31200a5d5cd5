/*
 * Progress of a triggered object action: not started, in progress or completed.
 */
namespace Mddso.Common.Events.MdssRemediations;

public enum ObjectTriggeredActionStatus
{
    NotStarted,
    InProgress,
    Completed
}
