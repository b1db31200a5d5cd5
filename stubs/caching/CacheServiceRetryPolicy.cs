// Stand-in for the maker's caching package: the retry policy the cache factory is built with (the in-memory store has nothing to retry).
namespace jalridex.mdss.caching;

public interface ICacheServiceRetryPolicy;

public sealed class CacheServiceRetryPolicy : ICacheServiceRetryPolicy;
