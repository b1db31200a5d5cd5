/*
 * Publishes runtime, host-disk and inventory readings as observable gauges on a meter obtained
 * from the injected IOptelMeter. The constructor registers every gauge once, and the metrics
 * pipeline then invokes the callbacks on each collection. Each callback checks IsTelemetryEnabled
 * first and yields no samples when it is off. The inventory gauges only read the snapshot held by
 * InventorySnapshotCache and yield nothing while Current is null. The disk gauges probe the drive
 * holding the application's base directory and stay silent if it cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using jalridex.optel;

namespace Mddso.Common.Telemetry
{
    /// <summary>
    /// Runtime and inventory instruments. Observable instruments read the cached inventory
    /// snapshot, so a metrics scrape never performs discovery.
    /// </summary>
    public sealed class InventoryMetrics
    {
        /// <summary>
        /// Every build-info sample carries this fixed value, so the useful data are the labels
        /// attached to it.
        /// </summary>
        private const long InfoMetricValue = 1L;

        private readonly IOptelMeter _meter;
        private readonly InventorySnapshotCache _cache;

        public InventoryMetrics(IOptelMeter meter, InventorySnapshotCache cache)
        {
            _meter = meter;
            _cache = cache;
            var instrumentedMeter = meter.GetMeter();

            // Gauges with unit "By" report bytes; the unitless inventory and load gauges report
            // counts, and build.info reports the constant identity sample.
            instrumentedMeter.CreateObservableGauge("mdssc.build.info", ObserveBuildInfo);
            instrumentedMeter.CreateObservableGauge("mdssc.process.memory.available_bytes", ObserveProcessMemory, unit: "By");
            instrumentedMeter.CreateObservableGauge("mdssc.host.disk.total_bytes", ObserveDiskTotal, unit: "By");
            instrumentedMeter.CreateObservableGauge("mdssc.host.disk.free_bytes", ObserveDiskFree, unit: "By");
            instrumentedMeter.CreateObservableGauge("mdssc.inventory.connections", ObserveConnectionsByCategory);
            instrumentedMeter.CreateObservableGauge("mdssc.inventory.repositories", ObserveRepositoriesPerConnection);
            instrumentedMeter.CreateObservableGauge("mdssc.load.connections.total", ObserveTotalConnections);
            instrumentedMeter.CreateObservableGauge("mdssc.load.repositories.total", ObserveTotalRepositories);
            instrumentedMeter.CreateObservableGauge("mdssc.load.active_scans", ObserveActiveScans);
        }

        private IEnumerable<Measurement<long>> ObserveBuildInfo()
        {
            if (!_meter.IsTelemetryEnabled()) return [];
            var version = BuildVersion();
            // Value is the constant 1: this is an identity sample. Build and
            // inventory details are labels, never metric values.
            return
            [
                new Measurement<long>(InfoMetricValue,
                    new KeyValuePair<string, object?>("service.version", version),
                    new KeyValuePair<string, object?>("os.type", RuntimeInformation.OSDescription),
                    new KeyValuePair<string, object?>("os.architecture", RuntimeInformation.OSArchitecture.ToString())),
            ];
        }

        // Total memory available to the GC, which honours a constrained container limit.
        private IEnumerable<Measurement<long>> ObserveProcessMemory()
        {
            if (!_meter.IsTelemetryEnabled()) return [];
            return [new Measurement<long>(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes)];
        }

        private IEnumerable<Measurement<long>> ObserveDiskTotal()
        {
            if (!_meter.IsTelemetryEnabled()) return [];
            // An unreadable drive yields no sample rather than zero, so a missing disk never looks
            // like a full one.
            return PrimaryDrive() is { } drive ? [new Measurement<long>(drive.TotalSize)] : [];
        }

        private IEnumerable<Measurement<long>> ObserveDiskFree()
        {
            if (!_meter.IsTelemetryEnabled()) return [];
            return PrimaryDrive() is { } drive ? [new Measurement<long>(drive.AvailableFreeSpace)] : [];
        }

        private IEnumerable<Measurement<long>> ObserveConnectionsByCategory()
        {
            var snapshot = ActiveSnapshot();
            if (snapshot is null) return [];
            // One sample per distinct category, so connections with categories A, A and B give 2
            // for A and 1 for B; an empty connection list yields no samples at all.
            return snapshot.Connections
                .GroupBy(c => c.Category)
                .Select(g => new Measurement<long>(g.Count(), new KeyValuePair<string, object?>("connection.category", g.Key)));
        }

        // Deliberately labelled by connection id/category only — never connection name,
        // host, username, password, path, or secret.
        private IEnumerable<Measurement<long>> ObserveRepositoriesPerConnection()
        {
            var snapshot = ActiveSnapshot();
            if (snapshot is null) return [];
            // One series per connection, including connections whose RepositoryCount is zero.
            return snapshot.Connections
                .Select(c => new Measurement<long>(c.RepositoryCount,
                    new KeyValuePair<string, object?>("connection.id", c.ConnectionId),
                    new KeyValuePair<string, object?>("connection.category", c.Category)));
        }

        private IEnumerable<Measurement<long>> ObserveTotalConnections()
        {
            var snapshot = ActiveSnapshot();
            // Unlike the grouped gauge, an empty connection list still yields one sample of 0,
            // because only a null snapshot suppresses output.
            return snapshot is null ? [] : [new Measurement<long>(snapshot.Connections.Count)];
        }

        private IEnumerable<Measurement<long>> ObserveTotalRepositories()
        {
            var snapshot = ActiveSnapshot();
            // Connections holding 3 and 5 repositories give a single sample of 8.
            return snapshot is null ? [] : [new Measurement<long>(snapshot.Connections.Sum(c => c.RepositoryCount))];
        }

        private IEnumerable<Measurement<long>> ObserveActiveScans()
        {
            var snapshot = ActiveSnapshot();
            return snapshot is null ? [] : [new Measurement<long>(snapshot.ActiveScans)];
        }

        /// <summary>
        /// Single gate for the inventory gauges: null covers both disabled telemetry and a cache
        /// with no snapshot yet, so every caller treats them alike.
        /// </summary>
        private InventorySnapshot? ActiveSnapshot() =>
            _meter.IsTelemetryEnabled() ? _cache.Current : null;

        private static string BuildVersion()
        {
            var fromEnv = Environment.GetEnvironmentVariable("BUILD_VERSION");
            // Unset, empty or whitespace-only values fall back to 0.0.0, so the service.version
            // label is never blank.
            return string.IsNullOrWhiteSpace(fromEnv) ? "0.0.0" : fromEnv;
        }

        private static DriveInfo? PrimaryDrive()
        {
            try
            {
                // The root of the directory the application runs from, such as / on Unix-like
                // systems, selects which disk is measured.
                var root = Path.GetPathRoot(AppContext.BaseDirectory);
                if (string.IsNullOrEmpty(root)) return null;
                var drive = new DriveInfo(root);
                // Reading sizes from a drive that is not ready throws, so such a drive counts as
                // absent.
                return drive.IsReady ? drive : null;
            }
            catch (Exception)
            {
                // Any failure while locating the drive becomes null, so the disk callbacks emit
                // nothing instead of throwing during collection.
                return null;
            }
        }
    }
}
