using jalridex.mdss.caching;

namespace Mddso.Common.Extensions;

public static class CacheOptionsHelper
{
    /// <summary>
    /// A cached file entry lives a fixed time after it is written, so a stale copy is dropped even if
    /// nobody invalidates it.
    /// </summary>
    public static CacheOptions GetObjectContentCacheOptions() => new()
    {
        ExpirationType = ExpirationType.AbsoluteExpirationRelativeToNow,
        ExpirationTimeSpan = TimeSpan.FromMinutes(10)
    };
}
