/*
 * Holds the message-bus routing settings for remediation-related messages. Each registered event
 * name maps to a queue name, exchange, exchange type, routing key, queue options and an optional
 * RPC timeout. The Options table is built once, when the class is first used, by the
 * GetDirectEventBusOptions helpers, and callers read it through GetOptions. The other public
 * strings are exchange names, routing-key prefixes and a queue suffix rather than keys in that
 * table.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.MdssRemediations;

public static class MdssRemediationsEvents
{
    /// <summary>
    /// Private names are read only inside this class, by the Options table below.
    /// </summary>
    private const    string ScanInstanceExchange = "scan_instance";
    
    /// <summary>
    /// nameof yields the member's own name, so the key text is "RemediationActionCompletedEvent",
    /// the same as the class of that name.
    /// </summary>
    public const    string RemediationActionCompletedEvent = nameof(RemediationActionCompletedEvent);
    public const    string TriggeredActionCompletedEvent   = nameof(TriggeredActionCompletedEvent);

    public const string GetSingleScanInstance = "GetSingleScanInstanceEvent";
    public const string ObjectIdentityDbRequestRpc = "ObjectIdentityDbRequestRpcEvent";
    public const string ObjectInformationDbRpc = "ObjectInformationDbRpcEvent";
    public const string DeleteFolders = "DeleteFoldersEvent";
    /// <summary>
    /// These exchange, suffix and prefix strings are not keys in Options, so passing one to
    /// GetOptions throws.
    /// </summary>
    public const string RemediationToRemediationsSdkExchange = "remediations_to_remediations_sdk";
    public const string QueueTag = "_queue";
    public const string RemediationActionPreProcessRoutingKeyPrefix = "remediation_action_preprocess_";
    public const string RemediationActionPostProcessRoutingKeyPrefix = "remediation_action_postprocess_";
    public const string GetObjectInformationRoutingKeyPrefix = "get_object_information_";
    public const string RemediationActionStartRoutingKeyPrefix = "remediation_action_start_";
    public const string DeleteFoldersSpecificRoutingKeyPrefix = "delete_folders_specific_";

    public const string TriggeredActionStartRoutingKeyPrefix = "triggered_action_start_";


    /// <summary>
    /// Private key whose value is "CancelFile"; outside callers must pass that literal text to
    /// GetOptions to reach its entry.
    /// </summary>
    private const string CancelFile = nameof(CancelFile);
    private const string CancelFileRemediationsQueue = "cancel_file_remediations_queue";
    private const string RemediationsExchange = "remediations_sdk_to_remediations";

    public const string StorageDbQueryEvent = nameof(StorageDbQueryEvent);
    private const string StoragesExchange = "storages";
    public const string GetScan = "GetScanEvent";
    public const    string GetSingleWorkflow                  = "GetSingleWorkflowEvent";
    private const   string WorkflowExchange                   = "workflow";

    public const string AccountDbQuery = "AccountDbQueryEvent";
    private const string AccountsExchange = "accounts";

    /// <summary>
    /// Uses the Dictionary indexer, so an unregistered key throws KeyNotFoundException instead of
    /// returning null.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    /// <summary>
    /// Direct-exchange settings: the queue is non-durable, non-exclusive and not auto-deleted,
    /// per-message QoS is off, and no timeout is set (null).
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new EventBusOptions(
            queueName,
            exchange,
            ExchangeType: "direct",
            routingKey,
            new QueueOptions(Durable: false,
                      Exclusive: false,
                      AutoDelete: false,
                      PerMessageQos: false),
            null
        );
    }
    
    /// <summary>
    /// Same queue settings as the overload above, plus a timeout; the table passes
    /// EventBusOptions.RpcLongTimeout here for the scan-instance, object-identity and
    /// object-information lookups.
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey, TimeSpan timeout)
    {
        return new EventBusOptions(
            queueName,
            exchange,
            ExchangeType: "direct",
            routingKey,
            new QueueOptions(Durable: false,
                Exclusive: false,
                AutoDelete: false,
                PerMessageQos: false),
            timeout
        );
    }

    /// <summary>
    /// Filled by a static initialiser, so a duplicate key would throw during type initialisation
    /// and make GetOptions unusable. Only the CancelFile entry differs from the helper's pattern:
    /// it uses a fanout exchange named "files_exchange" and reuses that name as the routing key.
    /// Under fanout semantics every bound queue receives the message whatever the key.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { GetSingleScanInstance, GetDirectEventBusOptions("get_scan_instance_queue", ScanInstanceExchange, "get_scan_instance", EventBusOptions.RpcLongTimeout) },
        { ObjectIdentityDbRequestRpc, GetDirectEventBusOptions("object_identity_db_queue", RemediationsExchange, "object_identity_db", EventBusOptions.RpcLongTimeout) },
        { ObjectInformationDbRpc, GetDirectEventBusOptions("object_information_db_queue", RemediationsExchange, "object_information_db", EventBusOptions.RpcLongTimeout) },
        { RemediationActionCompletedEvent, GetDirectEventBusOptions("remediation_completed_queue", RemediationsExchange, "remediation_completed") },
        { TriggeredActionCompletedEvent, GetDirectEventBusOptions("triggered_action_completed_queue", RemediationsExchange, "triggered_action_completed") },
        {
            CancelFile, new EventBusOptions(
                CancelFileRemediationsQueue,
                "files_exchange",
                ExchangeType: "fanout",
                "files_exchange",
                new QueueOptions(Durable: false,
                    Exclusive: false,
                    AutoDelete: false,
                    PerMessageQos: false),
                null
            )
        },
        { DeleteFolders, GetDirectEventBusOptions("delete_empty_folders", "remediations", "delete_empty_folders") },
        { StorageDbQueryEvent, GetDirectEventBusOptions("storage_db_query_queue", StoragesExchange, "storage_db_query") },
        { GetScan, GetDirectEventBusOptions("get_scan_queue", "scan", "get_scan") },
        { GetSingleWorkflow, GetDirectEventBusOptions("get_workflow_queue", WorkflowExchange, "get_workflow") },
        { AccountDbQuery, GetDirectEventBusOptions("account_db_query_queue", AccountsExchange, "account_db_query") }
    };
}
