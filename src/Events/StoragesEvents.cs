/*
 * Holds storage event names, exchange names, routing keys, routing-key prefixes and the shared
 * queue suffix, plus a builder for direct-exchange options. The builder gives a non-durable,
 * non-exclusive, non-auto-deleted queue and passes no RPC timeout. The caller picks the queue,
 * exchange and routing key.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

public static class StoragesEvents
{
    public const string StorageDbQueryEvent = "StorageDbQueryEvent";
    public const string ValidateStoragePartitionEvent = "ValidateStoragePartitionEvent";

    public const string StorageDbQueue = "storage_db_query_queue";
    public const string StoragesExchange = "storages";
    public const string CreateStorageEventRoutingKeyPrefix = "create_storage_";
    public const string EditStorageEventRoutingKeyPrefix = "edit_storage_";
    public const string UpdateOtherStoragesEventRoutingKeyPrefix = "update_other_storages_";
    public const string ValidateStorageLicenseRoutingKeyPrefix = "validate_storage_license";
    public const string StorageDbQueryEventRoutingKey = "storage_db_query";
    public const string ValidateCredentialsRequestPrefix = "validate_credentials_request_";
    public const string ValidateStoragePartitionEventRoutingKeyPrefix = "validate_storage_partition_";

    public const string Queue = "_queue";
    public const string StoragesToStorageSdkExchange = "storages_specific_storage";

    /// <summary>
    /// The settings match the other event classes' direct builders, but each class keeps its own
    /// copy, so a change here does not affect them.
    /// </summary>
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
