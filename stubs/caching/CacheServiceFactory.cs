// Stand-in for the maker's caching package: hands out hash-cache services over the one process-wide store.
namespace jalridex.mdss.caching;

public interface ICacheServiceFactory
{
    // No parameters: callers use it as a Func<ICacheHashService> method group.
    ICacheHashService CreateHashService();
}

public sealed class CacheServiceFactory : ICacheServiceFactory
{
    // Taken for the maker's constructor shape (both are registered together); memory access does not fail.
    public CacheServiceFactory(ICacheServiceRetryPolicy retryPolicy)
    {
    }

    public ICacheHashService CreateHashService() => new MemoryCacheHashService();
}
