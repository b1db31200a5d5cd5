using Mddso.Common.Caching;
using Mddso.Common.Classes;
using Mddso.Common.Data.Composites;
using Mddso.Common.EventBus;
using Mddso.Common.Providers;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.EventBus;

internal static class BusServices
{
    /// <summary>The bus, cache, tenant, bus services and account provider that every bus host of these tests registers.</summary>
    public static IServiceCollection AddBusServices(this IServiceCollection services) => services
        .AddLogging()
        .AddInProcessEventBus()
        .AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>()
        .AddTransient<ICacheServiceFactory, CacheServiceFactory>()
        .AddTransient<IEventBusTenantProvider, MdsscTenantProvider>()
        .AddSingleton<ICommonEventBusService, CommonEventBusService>()
        .AddSingleton<IStorageEventBusService, StorageEventBusService>()
        .AddTransient<IReadCachedProvider<AccountDto>, AccountDtoCachedProvider>();
}

/// <summary>
/// The library's bus services and cached providers, registered as a host registers them, over one in-process bus.
/// The cache is process-wide, so tests key it with fresh ids.
/// </summary>
internal sealed class BusHost : IDisposable
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

    private readonly ServiceProvider _provider = new ServiceCollection()
        .AddBusServices()
        .AddSingleton<IEventBusService, EventBusService>()
        .AddTransient<IReadCachedProvider<ScanCompositeBase.ScanComposite>, ScanCachedProvider>()
        .AddSingleton<IStorageClient, StorageClient>()
        .BuildServiceProvider();

    public T Get<T>() where T : notnull => _provider.GetRequiredService<T>();

    /// <summary>The bus as the other services (publishers and responders outside the library) reach it.</summary>
    public IEventBus Bus => Get<IEventBusFactory>().GetEventBus();

    public ICacheHashService Cache => Get<ICacheServiceFactory>().CreateHashService();

    /// <summary>A direct route; an RPC sent on it that nobody answers fails after the test's patience.</summary>
    public static EventBusOptions Direct(string queue, string exchange, string routingKey) =>
        new(queue, exchange, ExchangeType.Direct, routingKey, new QueueOptions(false, false, false), Patience);

    /// <summary>Subscribes on the given route; the task gives the first message that arrives.</summary>
    public async Task<Task<T>> Receive<T>(EventBusOptions options) where T : EventBusInternalMessage
    {
        var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        await Bus.Subscribe<T>(options, (message, _) => Task.FromResult(received.TrySetResult(message)));
        return received.Task.WaitAsync(Patience);
    }

    /// <summary>Answers RPCs on the given route and counts the requests.</summary>
    public async Task<Func<int>> Answer<TMessage, TResponse>(EventBusOptions options, Func<TMessage, TResponse> reply)
        where TMessage : EventBusInternalMessage where TResponse : RpcResponse
    {
        var requests = 0;
        await Bus.SubscribeRpc<TMessage, TResponse>(options, (message, _) =>
        {
            Interlocked.Increment(ref requests);
            return Task.FromResult(reply(message));
        });
        return () => Volatile.Read(ref requests);
    }

    public void Dispose() => _provider.Dispose();
}
