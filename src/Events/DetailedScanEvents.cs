/*
 * Holds scan event names, exchange and queue names, and a static table mapping each event name to
 * the options its publisher and consumer share. Direct entries use non-auto-deleted queues with
 * either the constructor's default RPC timeout or the library's long one. Fanout entries use
 * auto-deleted queues, so each bound queue gets every message.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

public static class DetailedScanEvents
{
    public const string GetDetailedScan = "GetDetailedScanEvent";
    public const string CreateRtpScan = "CreateRtpScanEvent";
    public const string GetScheduledScanQueryDb = "GetScheduledScanQueryDbEvent";
    public const string DeleteScan = "DeleteScanEvent";
    public const string ProcessScan = "ProcessScan";
    public const string ProcessScannedFile = "ProcessScannedFile";

    public const string ScanDetailsExchange = "scan_details";
    public const string CompletedScanEvent = "CompletedScanEvent";
    public const string CompletedScanQueue = "completed_scan_queue";
    private const string CompletedScanExchangeFanout = "complete_scan_exchange_fanout";
    /// <summary>
    /// RabbitMQ reads x-message-ttl in milliseconds, so 900000 means queued completion messages
    /// expire after 15 minutes.
    /// </summary>
    private const int CompletedScanMessageTtl = 900000;
    public const string ScanFanoutExchange = "scan_fanout";
    public const string DeleteScannedFile = "DeleteScanArchiveEvent";
    public const string DeleteScannedFileQueue = "delete_scanned_file_queue";

    public const string ScanExchange = "scan";
    public const string GetDetailedScanEventRoutingKey = "get_detailed_scan";
    public const string Queue = "_queue";

    /// <summary>
    /// The table is built once at type load, and a duplicate key in this initializer would make the
    /// type fail to initialize.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { GetDetailedScan, GetDirectEventBusOptions($"{nameof(GetDetailedScanEventRoutingKey)}{Queue}", ScanDetailsExchange, GetDetailedScanEventRoutingKey)},
        { DeleteScan, GetDirectEventBusOptions("delete_scan_queue", ScanExchange, "delete_scan", EventBusOptions.RpcLongTimeout) },
        { ProcessScan, GetDirectEventBusOptions("process_scan_queue", ScanExchange, "process_scan", EventBusOptions.RpcLongTimeout) },
        { ProcessScannedFile, GetDirectEventBusOptions("process_scan_file_queue", ScanExchange, "process_scan_file", EventBusOptions.RpcLongTimeout) },
        { DeleteScannedFile, GetFanoutEventBusOptions(DeleteScannedFileQueue, ScanFanoutExchange) },
        { GetScheduledScanQueryDb, GetDirectEventBusOptions("get_scan_schedule_query_queue", "workflow", "get_scan_schedule") },
        { CompletedScanEvent, GetFanoutEventBusOptions(CompletedScanQueue, CompletedScanExchangeFanout, "scan_completed", new Dictionary<string, object> { ["x-message-ttl"] = CompletedScanMessageTtl }) },  // Shared queue between all instances
    };

    /// <summary>
    /// Keys without an entry, such as CreateRtpScan, throw KeyNotFoundException.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new EventBusOptions
        (
            QueueName: queueName,
            Exchange: exchange,
            ExchangeType: ExchangeType.Direct,
            RoutingKey: routingKey,
            QueueOptions: new QueueOptions(Durable: false, Exclusive: false, AutoDelete: false, Nowait: false)
        );
    }
    
    /// <summary>
    /// Uses an empty routing key, and AutoDelete lets the broker remove the queue once its last
    /// consumer leaves.
    /// </summary>
    public static EventBusOptions GetFanoutEventBusOptions(string queueName, string exchange)
    {
        return new EventBusOptions
        (
            QueueName: queueName,
            Exchange: exchange,
            ExchangeType: ExchangeType.Fanout,
            RoutingKey: string.Empty,
            QueueOptions: new QueueOptions(Durable: false, Exclusive: false, AutoDelete: true, Nowait: false)
        );
    }

    /// <summary>
    /// This private overload serves fanout entries that need a routing key or extra queue
    /// arguments; null arguments leave Arguments null.
    /// </summary>
    private static EventBusOptions GetFanoutEventBusOptions(string queueName, string exchange, string routingKey, IDictionary<string, object>? arguments = null)
    {
        return new EventBusOptions
        (
            QueueName: queueName,
            Exchange: exchange,
            ExchangeType: ExchangeType.Fanout,
            RoutingKey: routingKey,
            QueueOptions: new QueueOptions(Durable: false, Exclusive: false, AutoDelete: true, Nowait: false, Arguments: arguments)
        );
    }

    /// <summary>
    /// Used by the delete, process-scan and process-file entries, which pass
    /// EventBusOptions.RpcLongTimeout.
    /// </summary>
    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey, TimeSpan timeout)
    {
        return new EventBusOptions
        (
            QueueName: queueName,
            Exchange: exchange,
            ExchangeType: ExchangeType.Direct,
            RoutingKey: routingKey,
            QueueOptions: new QueueOptions(Durable: false, Exclusive: false, AutoDelete: false, Nowait: false),
            RpcTimeout: timeout
        );
    }
}
