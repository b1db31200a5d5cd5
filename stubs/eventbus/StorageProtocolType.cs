// Stand-in for the maker's eventbus.common package: the storage protocol some bus events carry.
namespace jalridex.mdss.eventbus.common;

public enum StorageProtocolType
{
    Local
}
