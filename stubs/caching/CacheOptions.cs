// Stand-in for the maker's caching package: how long a cached value lives.
namespace jalridex.mdss.caching;

public class CacheOptions
{
    public ExpirationType ExpirationType { get; set; }
    public TimeSpan ExpirationTimeSpan { get; set; }
}

// Both kinds mean "expires ExpirationTimeSpan after the write"; a rewrite restarts the window.
public enum ExpirationType
{
    Absolute,
    AbsoluteExpirationRelativeToNow
}
