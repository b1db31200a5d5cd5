// Stand-in for the maker's core.infrastructure package: enums that bus events carry; src names no value of them.
namespace jalridex.mdss.core.infrastructure;

public enum StorageVendorType
{
}

public enum StorageContentType
{
}

public enum ObjectIdentityType
{
}

public enum IdentityActionRemediationType
{
}

public enum ScanDateFilter
{
}

public enum SortDirectionFilter
{
}
