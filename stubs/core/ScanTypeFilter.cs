// Stand-in for the maker's core.infrastructure package: the scan-type filter, numbered as ScanType so one casts to the other.
namespace jalridex.mdss.core.infrastructure;

public enum ScanTypeFilter
{
    OnDemand = 0,
    RealTime = 1
}
