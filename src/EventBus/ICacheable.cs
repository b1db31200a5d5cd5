namespace Mddso.Common.EventBus;

/// <summary>
/// Interface for messages that support caching
/// </summary>
public interface ICacheable
{
    /// <summary>
    /// Gets the cache key for this message
    /// </summary>
    /// <returns>The cache key</returns>
    string GetCacheKey();
}
