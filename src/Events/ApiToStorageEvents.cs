/*
 * Builds direct-exchange event-bus options for API-to-storage requests and holds the exchange name
 * and routing-key strings those requests use. Both builders give a non-durable, non-exclusive,
 * non-auto-deleted queue. They differ only in the RPC timeout: the first leaves it null, and the
 * second takes it from the argument, then from an environment variable, then from a six-minute
 * fallback.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

public static class ApiToStorageEvents
{
    public const string ApiToSpecificStorageExchange = "api_to_specific_storage";
    public const string EnumerateStorageContentPrefix = "enumerate_storage_content_";
    public const string EnumerateStorageResourcesPrefix = "enumerate_storage_resources_content_";
    public const string EnumerateRepositoryReferencesPrefix = "enumerate_repository_references_";
    public const string ExtractScanMetadata = "extract_scan_metadata_query_";
    public const string GetWebhookEventTypes = "get_webhook_event_types_";

    /// <summary>
    /// RpcTimeout is set to null here rather than to DefaultRpcTimeout, so these options carry no
    /// timeout of their own.
    /// </summary>
    public static jalridex.mdss.eventbus.common.EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new jalridex.mdss.eventbus.common.EventBusOptions
        (
            QueueName: queueName,
            Exchange: exchange,
            ExchangeType: ExchangeType.Direct,
            RoutingKey: routingKey,
            QueueOptions: new QueueOptions(Durable: false, Exclusive: false, AutoDelete: false, Nowait: false),
            RpcTimeout: null
        );
    }

    /// <summary>
    /// A caller-supplied timeout wins. When it is omitted or null, the property below is read at
    /// this call; for example, no argument with the variable set to "10" gives ten minutes.
    /// </summary>
    public static jalridex.mdss.eventbus.common.EventBusOptions GetDirectEventBusOptionsWithTimeout(string queueName, string exchange, string routingKey, TimeSpan? rpcTimeout = null)
    {
        return new jalridex.mdss.eventbus.common.EventBusOptions
        (
            QueueName: queueName,
            Exchange: exchange,
            ExchangeType: ExchangeType.Direct,
            RoutingKey: routingKey,
            QueueOptions: new QueueOptions(Durable: false, Exclusive: false, AutoDelete: false, Nowait: false),
            RpcTimeout: rpcTimeout ?? DefaultRpcTimeout
        );
    }

    /// <summary>
    /// Gets the default RPC timeout from environment variable or uses a fallback of 6 minutes.
    /// </summary>
    /// <returns>TimeSpan representing the default RPC timeout</returns>
    private static TimeSpan DefaultRpcTimeout {
        // The getter rereads the environment on every access, so a changed variable affects later
        // calls.
        get {
        var fallbackTimeout = TimeSpan.FromMinutes(6);

        var envValue = Environment.GetEnvironmentVariable("RABBITMQ_RPC_DEFAULT_MDDSO_TIMEOUT");
        if (string.IsNullOrWhiteSpace(envValue))
        {
            return fallbackTimeout;
        }

        // Only whole minutes parse, so "1.5" or "abc" falls back to six minutes, while "0" or "-2"
        // parses and is returned as a zero or negative span.
        if (int.TryParse(envValue, out var minutes))
        {
            return TimeSpan.FromMinutes(minutes);
        }

        return fallbackTimeout;
        }
    }
}
