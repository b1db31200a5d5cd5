
namespace Mddso.Common.Events.MdssRemediations;

/// <summary>
/// Explicit values from 5 upward are fixed. Keep existing numbers when adding members, since stored
/// or sent values depend on them.
/// </summary>
public enum RemediationActionType
{
    /// <summary>
    /// Tagging action will ADD a tag to the cloud provider metadata of the object and then perform a copy of the object
    /// to the same location to persist the tag.
    /// This is highly discouraged as it can be not supported by some storage types and it is a costly action.
    /// </summary>
    Tagging,
    MoveSanitized = 5,
    MoveAllowed = 6,
    DeleteOriginal = 7,
    MoveBlocked = 8,
    CopyAllowed = 9,
    CopyBlocked = 10,
    CopySanitized = 11,
    KeepAllowed = 12,
    KeepBlocked = 13,
    KeepSanitized = 14,
    ScanFileVersions = 15,
    MovedDiscovered = 16,
    CopyDiscovered = 17,
    KeepDiscovered  = 18,
    DeleteSanitized = 19
}  
 
   
/// <summary>
/// Overall outcome of a remediation.
/// </summary>
public enum RemediationResult
{
    Success,
    Error,
    Cancelled
}
