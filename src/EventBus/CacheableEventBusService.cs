/*
 * Wraps the common event bus service and puts a read-through cache in front of RPC calls whose
 * message implements ICacheable. Other messages, and the service-address and bundle-received
 * methods, go straight to the inner service. Cached responses are held in a hash cache with a
 * fixed 300-second lifetime.
 */
using Mddso.Common.Events;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.EventBus;

public class CacheableEventBusService : ICacheableEventBusService
{
    private ICommonEventBusService _eventBusService;
    private readonly ICacheHashService _cacheHashService;
    
    private const int ExpirationTimeSeconds = 300;
    /// <summary>
    /// Absolute expiry: an entry stored at t=0 is gone at t=300 seconds however often it is read,
    /// so a cached answer can be up to five minutes old.
    /// </summary>
    private static readonly CacheOptions CacheOptions = new()
    {
        ExpirationType = ExpirationType.Absolute,
        ExpirationTimeSpan = TimeSpan.FromSeconds(ExpirationTimeSeconds)
    };

    public CacheableEventBusService(ICommonEventBusService eventBusService, ICacheServiceFactory cacheServiceFactory)
    {
        _eventBusService = eventBusService;
        _cacheHashService = cacheServiceFactory.CreateHashService();
    }
    
    public async Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message,
        CancellationToken cancellationToken = default) 
        where TMessage : EventBusInternalMessage 
        where TResponse : RpcResponse, new()
    {
        // Messages that are not ICacheable never touch the cache.
        if (message is not ICacheable cacheable)
        {
            return await _eventBusService.PublishRpc<TMessage, TResponse>(message, cancellationToken);
        }

        // The key comes from the message itself, so any two messages giving the same key share one
        // cached response.
        var cacheKey = cacheable.GetCacheKey();

        var result = await _cacheHashService.Get<TResponse>(cacheKey, cancellationToken);

        // A null result is a miss; on a miss the bus is called and the response is stored,
        // whatever it holds.
        if (result != null)
        {
            return result;
        }
        
        var response = await _eventBusService.PublishRpc<TMessage, TResponse>(message, cancellationToken);

        await _cacheHashService.Set(cacheKey, response, CacheOptions, cancellationToken);
        return response;
    }

    /// <summary>
    /// Pass-through with no caching.
    /// </summary>
    public Task<GetServiceAddressRpcResponse> PublishGetServiceAddressRpc(GetServiceAddressRpcEvent message,
        CancellationToken cancellationToken = default)
        => _eventBusService.PublishGetServiceAddressRpc(message, cancellationToken);
        
    public Task SubscribeToGetServiceAddressRpc(
        Func<GetServiceAddressRpcEvent, CancellationToken, Task<GetServiceAddressRpcResponse>> callbackFunction,
        ServiceCapability serviceCapability,
        CancellationToken cancellationToken = default)
        => _eventBusService.SubscribeToGetServiceAddressRpc(callbackFunction, serviceCapability, cancellationToken);
    
    public Task PublishCrossDomainBundleReceivedEvent(
        CrossDomainBundleReceivedEvent message,
        CancellationToken cancellationToken = default)
        => _eventBusService.PublishCrossDomainBundleReceivedEvent(message, cancellationToken);
}
