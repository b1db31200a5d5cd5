namespace Mddso.Common.Events.MdssRemediations;

/// <summary>
/// Numbers are explicit, with the 100 range kept apart from the allowed and blocked actions. Never
/// renumber existing members.
/// </summary>
public enum ObjectMessageRemediationActionType
{
    /// <summary>
    /// Tagging action will ADD a tag to the cloud provider metadata of the object and then perform a copy of the object
    /// to the same location to persist the tag.
    /// This is highly discouraged as it can be not supported by some storage types and it is a costly action.
    /// </summary>
    Tagging = 0,
    AllowedMoved = 5,
    BlockedMoved = 6,
    BlockedDelete = 7,
    AllowedSanitizedMoved = 8,
    AllowedCopied = 9,
    BlockedCopied = 10,
    AllowedSanitizedCopied = 11,
    AllowedSanitizedDeleted = 12,
    AllowedDeleted = 13,
    AllowedKept = 14,
    BlockedKept = 15,
    AllowedSanitizedKept = 16,
    BlockedSanitizedCopied = 17,
    BlockedSanitizedMoved = 18,
    BlockedSanitizedDeleted = 19,
    BlockedSanitizedKept = 20,
    /// <summary>
    /// A separate range from the allowed and blocked outcomes above.
    /// </summary>
    SoftDelete = 100,
    PackageDelete = 101,
    Copy = 102
}
