/*
 * Collects the values needed to create an object identity and link it: the storage object hash,
 * path, storage id, processing type, identity type, remediation type and last-modified date.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ObjectIdentity;

[Serializable]
public sealed class CreateAndLinkObjectIdentityData
{
    /// <summary>
    /// Copies each argument to the property of the same name without validation, so null strings
    /// are stored as given.
    /// </summary>
    public CreateAndLinkObjectIdentityData(string storageObjectHash, string path, string storageId,
        ProcessingType processingType, ObjectIdentityType objectIdentityType, IdentityActionRemediationType remediationType, DateTime lastModifiedDate)
    {
        StorageObjectHash = storageObjectHash;
        Path            = path;
        StorageId       = storageId;
        ProcessingType  = processingType;
        ObjectIdentityType = objectIdentityType;
        RemediationType = remediationType;
        LastModifiedDate = lastModifiedDate;
    }

    /// <summary>
    /// All properties stay settable, so values passed to the constructor can be replaced later.
    /// </summary>
    public string                    StorageObjectHash { get; set; }
    public string                    Path              { get; set; }
    public string                    StorageId         { get; set; }
    public ProcessingType            ProcessingType    { get; set; }
    public ObjectIdentityType        ObjectIdentityType    { get; set; }
    public IdentityActionRemediationType RemediationType { get; set; }
    public DateTime                  LastModifiedDate  { get; set; }

}
