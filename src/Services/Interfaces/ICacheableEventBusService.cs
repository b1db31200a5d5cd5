namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// The common bus calls, with the replies to ICacheable messages served from the cache.
/// </summary>
public interface ICacheableEventBusService : ICommonEventBusService;
