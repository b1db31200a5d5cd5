// Stand-in for the maker's mdcs.common package: the priority a bus message and a scan carry (stored as its number).
namespace jalridex.mdcs.common;

public enum MessagePriority
{
    Normal = 0
}
