/*
 * Chooses between pushing changes directly and opening a pull request.
 */
namespace Mddso.Common.Data.Entities
{
    public enum PushBehaviour
    {
        PushDirectly,
        CreatePullRequest,
    }
}
