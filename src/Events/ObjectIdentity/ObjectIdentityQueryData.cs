/*
 * Holds the keys for looking up an object identity: path, hash, storage id, processing type and
 * last-modified time.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ObjectIdentity
{
    public sealed class ObjectIdentityQueryData
    {
        /// <summary>
        /// Stores the arguments unchecked. There is no parameterless constructor, so
        /// System.Text.Json would bind these parameters to the same-named properties when it
        /// deserialises.
        /// </summary>
        public ObjectIdentityQueryData(string objectPath, string storageObjectHash, string storageId, ProcessingType processingType, DateTime lastModifiedTime)
        {
            ObjectPath = objectPath;
            StorageObjectHash = storageObjectHash;
            StorageId = storageId;
            ProcessingType = processingType;
            LastModifiedTime = lastModifiedTime;
        }

        public string         ObjectPath        { get; set; }
        public string         StorageObjectHash { get; set; }
        public string         StorageId         { get; set; }
        public ProcessingType ProcessingType    { get; set; }
        public DateTime       LastModifiedTime  { get; set; }

    }
}
