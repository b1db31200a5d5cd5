/*
 * Runs telemetry end to end on the test database, with OTLP collectors listening on loopback. Each
 * test builds one or more hosts through CreateAsync and takes a fresh tenant. It writes collectors
 * and the enabled flag through the settings repository, then calls StartAsync to apply what was
 * stored. Export is checked by polling a LoopbackCollector for text in the posted protobuf bodies
 * with Eventually, which fails after TelemetryHost.Patience. Variables set for one host are
 * cleared in finally blocks, because the process keeps them for the tests that follow.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.optel;
using Mddso.Common.Telemetry;
using Microsoft.Extensions.DependencyInjection;
using static Mddso.Common.Tests.Telemetry.TelemetryHost;

namespace Mddso.Common.Tests.Telemetry;

/// <summary>
/// Telemetry as a host runs it: settings in PostgreSQL, the bootstrapper, the reconfigure fan-out on the
/// in-process bus and OTLP export to collectors on loopback. The on/off switch is process-wide, so these
/// tests run one at a time (one class).
/// </summary>
public sealed class TelemetryTests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Start_seeds_the_default_collector_and_applies_the_stored_settings(bool enabled)
    {
        await using var collector = await LoopbackCollector.StartAsync();
        using var host = await CreateAsync();
        // Gives this test a tenant of its own before the settings writes below.
        NewTenant();
        await host.Settings.AddCollector(Collector(collector.Url), default);
        await host.Settings.SetEnabled(enabled, default);
        // Seeded disabled, so this address is never contacted.
        const string seeded = "http://127.0.0.1:9/";
        // These variables describe the collector the bootstrapper seeds on start. EnvVar finds
        // their real names by suffix. The protocol is deliberately untidy, to show that it is
        // stored normalized.
        Environment.SetEnvironmentVariable(EnvVar("_COLLECTOR_ENDPOINT"), seeded);
        Environment.SetEnvironmentVariable(EnvVar("_COLLECTOR_PROTOCOL"), " HTTP/Protobuf");
        try
        {
            await host.StartAsync();
        }
        finally
        {
            // Clearing them in finally stops later hosts in this process from seeding the same
            // collector, even when StartAsync throws.
            Environment.SetEnvironmentVariable(EnvVar("_COLLECTOR_ENDPOINT"), null);
            Environment.SetEnvironmentVariable(EnvVar("_COLLECTOR_PROTOCOL"), null);
        }

        // Assert.Single with a predicate also proves the seeded collector was stored exactly once.
        var seededCollector = Assert.Single((await host.Settings.GetSettings(default)).Collectors, c => c.EndpointUrl == seeded);
        Assert.False(seededCollector.Enabled);
        Assert.Equal("http/protobuf", seededCollector.Protocol);
        // The meter's switch follows the enabled flag stored above, not the seeded collector.
        Assert.Equal(enabled, host.Get<IOptelMeter>().IsTelemetryEnabled());

        // One scan count and one span give the collector something to receive when export is on.
        host.Get<ScanMetrics>().RecordScansStarted(2, "DirectFile", "Full");
        using (host.Get<IOptelActivitySource>().GetActivitySource().StartActivity("telemetry-test-scan")) { }

        if (enabled)
        {
            await Eventually(() => collector.Received("metrics", "mdssc.scans.started") && collector.Received("traces", "telemetry-test-scan"),
                "the scan count and the span reach the collector");
        }
        else
        {
            // With export off there is nothing to wait for. The test therefore waits well past the
            // 300 ms and 100 ms intervals TelemetryHost sets, then expects no POST at all.
            await Task.Delay(TimeSpan.FromSeconds(1.5));
            Assert.Equal(0, collector.Posts);
        }
    }

    [Fact]
    public async Task Published_settings_reach_every_running_instance_and_each_exports_to_the_added_collector()
    {
        await using var first = await LoopbackCollector.StartAsync();
        await using var added = await LoopbackCollector.StartAsync();
        // One in-process bus shared by both hosts acts as the broker, so a reconfigure published
        // by one host reaches the other.
        using var bus = new InProcessEventBusFactory();
        NewTenant();
        // Two services on one broker: each names its meter and its fan-out queue after itself.
        string[] names = [$"telemetry-a-{Guid.NewGuid():N}", $"telemetry-b-{Guid.NewGuid():N}"];
        var hosts = new List<TelemetryHost>();
        try
        {
            foreach (var name in names)
            {
                // This is set before each host is built and started, so each host picks up its own
                // name.
                Environment.SetEnvironmentVariable(EnvVar("_ACTIVITY_SOURCENAME"), name);
                var host = await CreateAsync(bus);
                hosts.Add(host);
                // Only the first host writes settings. NewTenant ran once, so the second host
                // starts from the same stored collector and flag.
                if (hosts.Count == 1)
                {
                    await host.Settings.AddCollector(Collector(first.Url), default);
                    await host.Settings.SetEnabled(true, default);
                }

                await host.StartAsync();
            }

            Environment.SetEnvironmentVariable(EnvVar("_ACTIVITY_SOURCENAME"), null);
            // A scan counted now and then, in each instance: a rebuilt provider reports only what it counted itself.
            bool Exported(LoopbackCollector collector)
            {
                hosts.ForEach(host => host.Get<ScanMetrics>().RecordScansStarted(1, "DirectFile", "Full"));
                // Both names must appear in the metrics bodies this collector received, which
                // shows that both instances exported there.
                return names.All(name => collector.Received("metrics", name));
            }

            await Eventually(() => Exported(first), "both instances export to the first collector");
            // The second collector is not configured yet, so it must have seen nothing.
            Assert.Equal(0, added.Posts);

            // The collector is added through the first host only. The publish below carries the
            // change to every instance on the bus, and a Metrics type is enough because only
            // metrics are checked.
            await hosts[0].Settings.AddCollector(Collector(added.Url, TelemetryCollectorType.Metrics), default);
            await hosts[0].Get<ITelemetryReconfigurePublisher>().PublishCurrent();

            await Eventually(() => Exported(added), "both instances export to the added collector");
        }
        finally
        {
            Environment.SetEnvironmentVariable(EnvVar("_ACTIVITY_SOURCENAME"), null);
            // Disposing each host stops its providers before the collectors are disposed at the
            // end of the method.
            hosts.ForEach(host => host.Dispose());
        }
    }

    [Fact]
    public async Task Inventory_gauges_report_the_snapshot_the_cache_gathered_from_the_source()
    {
        // The source returns one fixed snapshot: three connections holding 2 + 0 + 5 = 7
        // repositories (two nas, one s3) and 4 active scans.
        var source = new Inventory(new InventorySnapshot
        {
            Connections = [Connection("c1", "nas", 2), Connection("c2", "nas", 0), Connection("c3", "s3", 5)],
            ActiveScans = 4,
        });
        using var host = await CreateAsync(configure: services => services
            .AddSingleton<IInventorySnapshotSource>(source)
            .AddSingleton<InventorySnapshotCache>()
            .AddSingleton<InventoryMetrics>());
        NewTenant();
        await host.Settings.SetEnabled(true, default);
        await host.StartAsync();

        // Only the host's own meter is listened to, so instruments from other meters in the
        // process cannot add or overwrite keys.
        var meter = host.Get<IOptelMeter>().GetMeter();
        var values = new ConcurrentDictionary<string, long>();
        using var listener = new MeterListener();
        listener.InstrumentPublished = (instrument, l) =>
        {
            if (instrument.Meter == meter) l.EnableMeasurementEvents(instrument);
        };
        // Values are keyed by instrument name followed by its tag values, joined with '|'. For
        // example, the c3 repositories gauge becomes mdssc.inventory.repositories|c3|s3, and an
        // untagged gauge is keyed by its name alone.
        listener.SetMeasurementEventCallback<long>((instrument, value, tags, _) =>
            values[string.Join('|', [instrument.Name, .. tags.ToArray().Select(tag => tag.Value)])] = value);
        listener.Start();
        // InventoryMetrics is registered but nothing else here resolves it, so the test resolves
        // it before polling.
        host.Get<InventoryMetrics>();

        // The first read starts the background gather and reports nothing; later reads serve the cached snapshot.
        await Eventually(() =>
        {
            // Each pass polls every enabled gauge once. The loop ends when active_scans has a
            // value.
            listener.RecordObservableInstruments();
            return values.ContainsKey("mdssc.load.active_scans");
        }, "the gauges report the gathered snapshot");
        // One more pass after the snapshot has arrived makes every gauge report from it, not only
        // active_scans.
        listener.RecordObservableInstruments();

        Assert.Equal(4, values["mdssc.load.active_scans"]);
        // 3 connections in total, and 7 repositories from 2 + 0 + 5.
        Assert.Equal(3, values["mdssc.load.connections.total"]);
        Assert.Equal(7, values["mdssc.load.repositories.total"]);
        // Per-category values count connections, not repositories: nas has two (c1 and c2), even
        // though c2 holds none.
        Assert.Equal(2, values["mdssc.inventory.connections|nas"]);
        Assert.Equal(1, values["mdssc.inventory.connections|s3"]);
        Assert.Equal(5, values["mdssc.inventory.repositories|c3|s3"]);
        // Gather ran once although the gauges were read several times, so the later reads were
        // served from the cache.
        Assert.Equal(1, source.Gathered);
    }

    [Fact]
    public async Task Spans_named_after_server_named_queues_are_dropped_and_others_recorded()
    {
        using var host = await CreateAsync();
        NewTenant();
        await host.Settings.SetEnabled(true, default);
        await host.StartAsync();
        var source = host.Get<IOptelActivitySource>().GetActivitySource();

        // Recorded is false both when the sampler drops the span and when StartActivity returns
        // null because nothing listens.
        bool Recorded(string name)
        {
            using var activity = source.StartActivity(name);
            return activity?.Recorded ?? false;
        }

        // A name containing an amq.gen- queue name is dropped, whether that name comes first or
        // last. A named exchange's receive span is kept.
        Assert.False(Recorded("amq.gen-JzTY20BRgKO-HjmUJj0wLg receive"));
        Assert.False(Recorded("process amq.gen-0e8d"));
        Assert.True(Recorded("reconfigure_telemetry_exchange receive"));
    }

    /// <summary>
    /// Gives the calling test a tenant name that no other test uses.
    /// </summary>
    private static void NewTenant() => TenantProvider.SetCurrentTenant($"telemetry-{Guid.NewGuid():N}");

    private static ConnectionInventory Connection(string id, string category, int repositories) =>
        new() { ConnectionId = id, Category = category, RepositoryCount = repositories };

    /// <summary>
    /// Counts Gather calls so the test can tell cached reads from fresh gathers. Interlocked and
    /// Volatile are used because the cache gathers in the background.
    /// </summary>
    private sealed class Inventory(InventorySnapshot snapshot) : IInventorySnapshotSource
    {
        private int _gathered;

        public int Gathered => Volatile.Read(ref _gathered);

        public Task<InventorySnapshot> Gather(CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref _gathered);
            return Task.FromResult(snapshot);
        }
    }
}
