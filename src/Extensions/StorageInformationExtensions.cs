using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Extensions;

public static class StorageInformationExtensions
{
    /// <summary>
    /// The storage a connection test reaches: its location and the account that holds its credentials.
    /// </summary>
    public static NewStorage ToStorage(this StorageInformation storageInformation) => new()
    {
        Source = storageInformation.Source,
        AccountId = storageInformation.AccountId ?? string.Empty,
    };

    /// <summary>
    /// The storage type as messages carry it; like a created storage's, its category is Nas whatever the protocol.
    /// </summary>
    public static StorageType ToStorageType(this StorageInformation storageInformation) => new()
    {
        CategoryType = StorageType.CategoryTypes.Nas,
        Name = storageInformation.Name,
        ProtocolType = (int)storageInformation.ProtocolType,
        VendorType = (int)storageInformation.VendorType
    };
}
