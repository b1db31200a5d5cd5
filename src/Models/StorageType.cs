/*
 * Names a storage type by integer codes for category, protocol and vendor; CategoryTypes defines
 * only Nas, as 0.
 */
namespace Mddso.Common.Models;

[Serializable]
public sealed class StorageType
{
    public required string Name { get; init; }
    public required int CategoryType { get; init; }
    public required int ProtocolType { get; init; }
    public required int VendorType { get; init; }

    /// <summary>
    /// Category numbers that CategoryType takes.
    /// </summary>
    public static class CategoryTypes
    {
        public const int Nas = 0;
    }
}
