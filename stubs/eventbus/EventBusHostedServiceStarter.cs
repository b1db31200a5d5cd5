// Stand-in for the maker's eventbus.common package: the hosted part that calls OnStarted on every registered IEventBusHostedService.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace jalridex.mdss.eventbus.common;

public sealed class EventBusHostedServiceStarter(IServiceProvider serviceProvider, ILogger<EventBusHostedServiceStarter> logger)
    : IHostedService, IDisposable
{
    // The services' subscriptions outlive StartAsync, so the scope they come from lives until the host is disposed.
    private IServiceScope? _scope;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _scope = serviceProvider.CreateScope();
        foreach (var service in _scope.ServiceProvider.GetServices<IEventBusHostedService>())
        {
            logger.LogInformation("Starting bus service {Service}", service.GetType().Name);
            await service.OnStarted(cancellationToken);
        }
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public void Dispose() => _scope?.Dispose();
}
