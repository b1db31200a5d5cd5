/*
 * Names and routing settings for discovery and scan events on the event bus. Event-name constants
 * key a fixed table of direct-exchange options, and GetOptions looks an event up in that table.
 * The remaining prefixes and suffixes are not keys in the table.
 */
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Discovery;

public static class DiscoveryEvents
{
    /// <summary>
    /// Keys come from nameof, so StartDiscovery is the string "StartDiscoveryEvent", and renaming
    /// that class changes the key.
    /// </summary>
    public const string StartDiscovery = nameof(StartDiscoveryEvent);
    private const string DiscoveryExchange = "discovery";
    public const string DiscoveryRequestFinished = nameof(DiscoveryRequestFinishedEvent);
    public const string ObjectDiscoveryFinished = nameof(ObjectDiscoveryFinishedEvent);
    public const string RequestDiscoveryRoutingKeyPrefix = "request_discovery_";
    public const string DiscoveryToDiscoverySdkExchange = "discovery_storage_discovery";
    private const string GenerateDownloadObjectInformation = "GenerateDownloadObjectInformationEvent";
    public const string Queue = "_queue";
    public const string Discovery = "_discovery";
    public const string RequestStopDiscoveryQueueKeyPrefix = "stop_";
    public const string RequestObjectDownloadKeyPrefix = "request_object_download_";
    public const string ObjectReadyForScanQueue = "object_ready_for_scan_queue";
    public const string ScanExchange = "scan";
    public const string GetScan = "GetScanEvent";
    public const string UpdateScan = "UpdateScanEvent";
    /// <summary>
    /// Each entry pairs a queue named with the Queue suffix, an exchange and a routing key. For
    /// example, StartDiscovery gives queue "start_discovery_queue", exchange "discovery" and
    /// routing key "start_discovery". A duplicate key would make the static initializer throw.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {StartDiscovery, GetDirectEventBusOptions($"start_discovery{Queue}", DiscoveryExchange, "start_discovery")},
        {DiscoveryRequestFinished, GetDirectEventBusOptions($"discovery_finished{Queue}", "storage_discovery_discovery", "discovery_finished")},
        {ObjectDiscoveryFinished, GetDirectEventBusOptions($"object_discovery_finished{Queue}", "storage_discovery_discovery", "object_discovery_finished")},
        {GenerateDownloadObjectInformation, GetDirectEventBusOptions($"request_object_download{Queue}", "scanning_discovery", "request_object_download")},
        {GetScan, GetDirectEventBusOptions($"get_scan{Queue}", ScanExchange, "get_scan")},
        {UpdateScan, GetDirectEventBusOptions($"update_scan{Queue}", ScanExchange, "update_scan")},
    };

    /// <summary>
    /// An unknown key throws KeyNotFoundException, and the prefix constants are not valid keys.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    /// <summary>
    /// The exchange type is always "direct" and the QueueOptions are the same for every entry, so
    /// entries differ only in their names.
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey) => new(queueName, exchange, "direct", routingKey, new QueueOptions(false, false, false, false, null));
}
