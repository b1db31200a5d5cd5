/*
 * Holds the remediation exchange name, the copy and delete routing-key prefixes for single-file
 * and whole-scan requests, and the queue suffix. Its one builder returns direct-exchange options
 * with a non-durable, non-exclusive, non-auto-deleted queue. The RPC timeout is left to the
 * constructor default, and the queue and routing key come from the caller.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

public static class RemediationEvents
{
    public const string RemediationToSpecificStorageExchange = "remediation_to_specific_storage";
    public const string RequestCopyFileRemediationPrefix = "request_copy_file_remediation_";
    public const string RequestCopyFilesRemediationPrefix = "request_copy_files_remediation_";
    public const string RequestDeleteFileRemediationPrefix = "request_delete_file_remediation_";
    public const string RequestDeleteFilesRemediationPrefix = "request_delete_files_remediation_";
    public const string Queue = "_queue";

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
}
