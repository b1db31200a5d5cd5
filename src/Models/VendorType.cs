namespace Mddso.Common.Models;

/// <summary>
/// Storage vendor. The numbers travel in messages and are stored (StorageType.VendorType), and the names
/// are part of queue names; the library names no value.
/// </summary>
public enum VendorType
{
}
