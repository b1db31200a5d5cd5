/*
 * Numbers the object identity database requests from 0 to 5: get, create-and-link, delete, and
 * updates of actions, of the identity or of both.
 */
namespace Mddso.Common.Events.ObjectIdentity;

public enum ObjectIdentityDbEventType
{
    GetObjectIdentityDbRequest = 0,
    CreateAndLinkObjectIdentityDbRequest = 1,
    UpdateObjectIdentityActionsDbRequest = 2,
    DeleteObjectIdentityDbRequest = 3,
    UpdateObjectIdentityDbRequest = 4,
    UpdateObjectIdentityAndActionsDbRequest = 5
}
