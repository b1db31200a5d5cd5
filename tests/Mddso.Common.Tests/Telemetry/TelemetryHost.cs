using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Providers;
using Mddso.Common.Telemetry;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.Telemetry;

/// <summary>
/// One service instance as a host joins telemetry: its data services, the bus (its own, or one shared with
/// other instances as a broker would be) and AddMdsscTelemetry. Disposing it stops its providers.
/// </summary>
internal sealed class TelemetryHost : IDisposable
{
    public static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);

    private readonly ServiceProvider _provider;

    static TelemetryHost()
    {
        // The SDK reads its export intervals from the environment: short ones keep the tests fast.
        Environment.SetEnvironmentVariable("OTEL_METRIC_EXPORT_INTERVAL", "300");
        Environment.SetEnvironmentVariable("OTEL_BSP_SCHEDULE_DELAY", "100");
    }

    private TelemetryHost(ServiceProvider provider) => _provider = provider;

    public static async Task<TelemetryHost> CreateAsync(IEventBusFactory? sharedBus = null, Action<IServiceCollection>? configure = null)
    {
        await TestDatabase.EnsureReadyAsync();
        var services = new ServiceCollection().AddLogging();
        if (sharedBus is not null)
        {
            services.AddSingleton(sharedBus);
        }

        services.AddInProcessEventBus().AddPostgresDbServices().AddMdsscTelemetry();
        configure?.Invoke(services);
        return new TelemetryHost(services.BuildServiceProvider());
    }

    public T Get<T>() where T : notnull => _provider.GetRequiredService<T>();

    public ITelemetrySettingsRepository Settings => Get<ITelemetrySettingsRepository>();

    public Task StartAsync() => Get<ITelemetryBootstrapper>().StartAsync();

    /// <summary>Reads a variable's name from the code's constants, by the end of the name.</summary>
    public static string EnvVar(string suffix) =>
        typeof(MdsscTelemetry).Assembly.GetType("Mddso.Common.Telemetry.TelemetryConstants+EnvVars")!.GetFields()
            .Select(field => (string)field.GetRawConstantValue()!)
            .Single(name => name.EndsWith(suffix, StringComparison.Ordinal));

    public static MdsscTelemetryCollector Collector(string url, TelemetryCollectorType type = TelemetryCollectorType.Custom, string protocol = "http/protobuf") =>
        new() { Type = type, Enabled = true, EndpointUrl = url, Protocol = protocol };

    public static async Task Eventually(Func<bool> condition, string what)
    {
        var deadline = DateTime.UtcNow + Patience;
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, $"Timed out waiting until {what}.");
            await Task.Delay(100);
        }
    }

    public void Dispose() => _provider.Dispose();
}
