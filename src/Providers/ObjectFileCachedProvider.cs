/*
 * Returns file records by id from a hash cache. On a miss it reads the file repository, converts
 * the record to a FileDto and caches it. It can also evict an entry. Both methods build the key as
 * "Object-Content-" plus the id, so any change to the format must be made in both.
 */
using Mddso.Common.Extensions;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

namespace Mddso.Common.Providers;

public sealed class ObjectFileCachedProvider : ICachedProvider<FileDto>, IReadCachedProvider<FileDto>
{
    private readonly IFileRepository m_fileRepository;
    private readonly ICacheServiceFactory m_cacheServiceFactory;

    public ObjectFileCachedProvider(IFileRepository fileRepository, ICacheServiceFactory cacheServiceFactory)
    {
        m_fileRepository = fileRepository;
        m_cacheServiceFactory = cacheServiceFactory;
    }

    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
    {
        var cacheService = m_cacheServiceFactory.CreateHashService();
        var cacheKey = "Object-Content-" + id;
        
        // When the removal reports false, the method logs a warning and returns false instead of
        // throwing, and the caller decides what to do.
        var result = await cacheService.RemoveCacheItem(cacheKey, cancellationToken);
        if (!result)
        {
            Log.Warning("Failed to remove scan in cache for key: {CacheKey}", cacheKey);
            return false;
        }
        return true;
    }

    public async Task<FileDto> GetById(string id, CancellationToken cancellationToken)
    {
        var cacheService = m_cacheServiceFactory.CreateHashService();
        var cacheKey = "Object-Content-" + id;
        
        var objectFile = await cacheService.Get<FileDto>(cacheKey, cancellationToken);
            
        if (objectFile is not null)
            return objectFile;

        // After a cache miss a missing record stays null and is not cached, so each later call for
        // that id reaches the repository again.
        objectFile = (await m_fileRepository.GetById(id, cancellationToken))?.ToFileDto();

        if (objectFile is not null)
        {
            // Cache expiry comes from CacheOptionsHelper.GetObjectContentCacheOptions.
            await cacheService.Set(cacheKey, objectFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
        }

        return objectFile;
    }
}
