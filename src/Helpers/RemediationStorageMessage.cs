/*
 * Carries a storage's name, id, client id and type as a serializable message. All four are set
 * through its only constructor and stay mutable afterwards.
 */
using Mddso.Common.Events;
using System;
using System.Text.Json.Serialization;

namespace Mddso.Common.Helpers
{
    [Serializable]
    public class RemediationStorageMessage
    {
        public RemediationStorageMessage(string name, string id, string clientId, StorageTypeMessage storageType)
        {
            Name = name;
            Id = id;
            ClientId = clientId;
            StorageType = storageType;
        }

        public string Name { get; set; }
        public string Id { get; set; }
        public string ClientId { get; set; }
        public StorageTypeMessage StorageType { get; set; }
    }
}
