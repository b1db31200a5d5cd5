namespace Mddso.Common.Models;

/// <summary>
/// Storage vendor. The numbers travel in messages and are stored (StorageType.VendorType), and the names
/// are part of queue names; src names no value yet.
/// </summary>
public enum VendorType
{
}
