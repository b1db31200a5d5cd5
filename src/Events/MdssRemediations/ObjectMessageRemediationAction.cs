/*
 * Describes one remediation action on an object: its type, fixed at initialisation, its changeable
 * state, and its id.
 */
namespace Mddso.Common.Events.MdssRemediations;

[Serializable]
public sealed class ObjectMessageRemediationAction
{
    public required ObjectMessageRemediationActionType  ObjectActionType  { get; init; } 
    public required ObjectMessageRemediationActionState ObjectActionState { get; set; }
    public required string                              Id            { get; set; }
}
