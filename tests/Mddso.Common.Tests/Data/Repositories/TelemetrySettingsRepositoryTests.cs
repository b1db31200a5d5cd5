/*
 * Checks the tenant's telemetry settings repository, where collectors are keyed by endpoint URL
 * and are added, updated and removed under a tenant that RepositoryHost creates; a second tenant
 * is checked for isolation, and concurrent adds are checked for lost updates.
 */
using Mddso.Common.Data.Repositories;
using Mddso.Common.Telemetry;

namespace Mddso.Common.Tests.Data.Repositories;

public class TelemetrySettingsRepositoryTests
{
    /// <summary>
    /// Builds a custom gRPC collector whose only varying parts are the endpoint and Enabled;
    /// Assert.Equal later compares a stored collector with a freshly built one, so it passes only
    /// if collectors compare by value.
    /// </summary>
    private static MdsscTelemetryCollector Collector(string url, bool enabled = false) =>
        new() { Type = TelemetryCollectorType.Custom, EndpointUrl = url, Protocol = "grpc", Enabled = enabled, ApiKey = "key" };

    [Fact]
    public async Task Collectors_are_added_updated_and_removed_by_endpoint_in_the_tenants_settings()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var telemetry = host.Get<ITelemetrySettingsRepository>();

        var initial = await telemetry.GetSettings(default);
        Assert.False(initial.Enabled);
        Assert.Empty(initial.Collectors);

        Assert.True(await telemetry.AddCollector(Collector("https://a"), default));
        Assert.False(await telemetry.AddCollector(Collector("https://a"), default));
        Assert.True(await telemetry.UpdateCollector(Collector("https://a", enabled: true), default));
        Assert.False(await telemetry.UpdateCollector(Collector("https://b"), default));
        await telemetry.SetEnabled(true, default);

        var stored = await telemetry.GetSettings(default);
        Assert.True(stored.Enabled);
        Assert.Equal(Collector("https://a", enabled: true), Assert.Single(stored.Collectors));
        // Another tenant, on a flow of its own so this test keeps its tenant, sees none of them.
        Assert.Empty((await Task.Run(async () => await (await RepositoryHost.ForNewTenantAsync()).Get<ITelemetrySettingsRepository>().GetSettings(default))).Collectors);

        Assert.True(await telemetry.RemoveCollector("https://a", default));
        // Removing a collector that is already gone returns false.
        Assert.False(await telemetry.RemoveCollector("https://a", default));
        Assert.Empty((await telemetry.GetSettings(default)).Collectors);
    }

    [Fact]
    public async Task Concurrent_changes_are_retried_from_a_fresh_read_and_none_is_lost()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        await host.Get<ITelemetrySettingsRepository>().SetEnabled(true, default);

        // Thirty rounds of two concurrent adds each must all succeed and leave 30 × 2 = 60
        // collectors, so neither add in a round may overwrite the other's change.
        for (var round = 0; round < 30; round++)
        {
            var added = await Task.WhenAll(Enumerable.Range(0, 2).Select(i =>
                host.Get<ITelemetrySettingsRepository>().AddCollector(Collector($"https://{round}/{i}"), default)));
            Assert.All(added, Assert.True);
        }

        Assert.Equal(60, (await host.Get<ITelemetrySettingsRepository>().GetSettings(default)).Collectors.Count);
    }
}
