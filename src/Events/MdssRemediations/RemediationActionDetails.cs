/*
 * Identifies one remediation action by id and type, with its metadata kept as a string.
 */
namespace Mddso.Common.Events.MdssRemediations;

[Serializable]
public class RemediationActionDetails
{
    public required string ActionId { get; set; }
    public required RemediationActionType ActionType { get; set; }
    public required string ActionMetadata { get; set; }
}
