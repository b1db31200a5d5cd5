/*
 * Has one triggered action type, RevertEncryption, which is also the default zero value.
 */
namespace Mddso.Common.Events.MdssRemediations;

public enum ObjectTriggeredActionType
{
    RevertEncryption
}
