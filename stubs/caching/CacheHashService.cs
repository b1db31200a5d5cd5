// Stand-in for the maker's caching package: the hash cache, kept as JSON copies in one process-wide MemoryCache.
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;

namespace jalridex.mdss.caching;

public interface ICacheHashService
{
    Task<T?> Get<T>(string key, CancellationToken cancellationToken = default);
    Task Set<T>(string key, T value, CacheOptions options, CancellationToken cancellationToken = default);
    Task<bool> RemoveCacheItem(string key, CancellationToken cancellationToken = default);
}

public sealed class MemoryCacheHashService : ICacheHashService
{
    // Static: the factory is transient, yet every service of the process must see the same entries.
    private static readonly MemoryCache Store = new(new MemoryCacheOptions());
    private static readonly Lock RemoveGate = new();

    // JSON in and out, so a caller that mutates its object (before Set or after Get) never changes the cached value.
    public Task<T?> Get<T>(string key, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(Store.TryGetValue(key, out string? json) ? JsonSerializer.Deserialize<T>(json!) : default);
    }

    public Task Set<T>(string key, T value, CacheOptions options, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Both expiration types count from this write.
        Store.Set(key, JsonSerializer.Serialize(value), new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = options.ExpirationTimeSpan
        });
        return Task.CompletedTask;
    }

    public Task<bool> RemoveCacheItem(string key, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (RemoveGate)
        {
            var existed = Store.TryGetValue(key, out _);
            Store.Remove(key);
            return Task.FromResult(existed);
        }
    }
}
