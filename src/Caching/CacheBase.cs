/*
 * Base class for typed caches kept in a hash cache service. Each subclass gets a key prefix taken
 * from its payload type name, and keys are built as prefix, hyphen, identifier. GetOrLoad reads
 * the key, and on a miss calls the subclass's Load, stores the result with an absolute expiry of
 * Ttl from now, and returns it. Load and Ttl throw NotSupportedException unless overridden, so
 * GetOrLoad works only in subclasses that override both; Invalidate works in any subclass.
 */
using jalridex.mdcs.common;
using jalridex.mdss.caching;

namespace Mddso.Common.Caching;

public abstract class CacheBase<T> where T : class
{
    private const string KeySeparator = "-";
    /// <summary>
    /// Checked in this order, and only the first match is removed.
    /// </summary>
    private static readonly string[] StrippedSuffixes = ["Dto", "Entry", "Cache"];

    private readonly Lazy<ICacheHashService> hashService;

    protected CacheBase(ICacheServiceFactory cacheServiceFactory)
    {
        // The hash service is created on the first use of Hash, not here.
        hashService = new Lazy<ICacheHashService>(cacheServiceFactory.CreateHashService);
        // Depends only on T, so every cache of the same payload type gets the same prefix.
        Prefix = DerivePrefix(PayloadTypeName);
    }

    protected ICacheHashService Hash => hashService.Value;

    protected string Prefix { get; }

    protected virtual TimeSpan Ttl =>
        throw new NotSupportedException(
            $"{typeof(T).Name} cache does not load-through; override {nameof(Ttl)} to use {nameof(GetOrLoad)}.");

    private static string PayloadTypeName
    {
        get
        {
            var type = typeof(T);
            if (type.IsGenericType &&
                type.GetGenericTypeDefinition() == typeof(List<>))
            {
                // List<ScanEntry> is named by its element type, ScanEntry.
                type = type.GetGenericArguments()[0];
            }

            return type.Name;
        }
    }

    protected virtual Task<T?> Load(string identifier, CancellationToken cancellationToken) =>
        throw new NotSupportedException(
            $"{typeof(T).Name} cache does not load-through; override {nameof(Load)} to use {nameof(GetOrLoad)}.");

    /// <summary>
    /// For T = AccountDto, identifier "42" gives "Account-42"; a null or empty identifier gives
    /// just "Account".
    /// </summary>
    protected string Key(string identifier) =>
        string.IsNullOrEmpty(identifier) ? Prefix : Prefix + KeySeparator + identifier;

    protected Task Invalidate(string identifier, CancellationToken cancellationToken) =>
        Hash.RemoveCacheItem(Key(identifier), cancellationToken);

    private static string DerivePrefix(string typeName)
    {
        foreach (var suffix in StrippedSuffixes)
        {
            // The length check keeps a type named exactly "Dto" as "Dto" rather than an empty
            // prefix.
            if (typeName.EndsWith(suffix, StringComparison.Ordinal) && typeName.Length > suffix.Length)
            {
                typeName = typeName[..^suffix.Length];
                break;
            }
        }

        return typeName;
    }

    protected async Task<T?> GetOrLoad(string identifier, CancellationToken cancellationToken)
    {
        var key = Key(identifier);
        var cached = await Hash.Get<T>(key, cancellationToken);
        if (cached is not null)
        {
            return cached;
        }

        // Ttl is read only after Load returns, so a subclass that overrides Load but not Ttl still
        // throws here, after loading.
        var loaded = await Load(identifier, cancellationToken);

        // The loaded value is written even when it is null.
        await Hash.Set(key, loaded, new CacheOptions
        {
            ExpirationType = ExpirationType.AbsoluteExpirationRelativeToNow,
            ExpirationTimeSpan = Ttl
        }, cancellationToken);

        return loaded;
    }
}
