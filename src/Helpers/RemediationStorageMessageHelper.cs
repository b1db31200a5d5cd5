/*
 * Turns a storage metadata string into a RemediationStorageMessage by deserializing it as
 * RemediationGenericStorage and copying its name, id, client id and storage type; the source and
 * functionality fields are dropped.
 */
using jalridex.mdss.database.common;
using System.Text.Json;

namespace Mddso.Common.Helpers;

public static class RemediationStorageMessageHelper
{
    public static RemediationStorageMessage GetRemediationStorageMessage(string storageMetadata)
    {
        RemediationGenericStorage remediationGenericStorage = DeserializerDataHelper.DeserializeMessage<RemediationGenericStorage>(storageMetadata);

        return new RemediationStorageMessage(remediationGenericStorage.Name, remediationGenericStorage.Id, remediationGenericStorage.ClientId, remediationGenericStorage.StorageType);
    }
}
