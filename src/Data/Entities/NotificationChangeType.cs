/*
 * Kinds of change a notification reports: added, updated, deleted, moved.
 */
namespace Mddso.Common.Data.Entities
{
    public enum NotificationChangeType
    {
        Added,
        Updated,
        Deleted,
        Moved,
    }
}
