/*
 * Holds the routing settings for package messages on the direct exchange "package_events". Each
 * key is the name of its event class, for example "CreatePackageEvent". GetOptions reads the fixed
 * table built at type initialisation, and the two GetDirectEventBusOptions overloads build its
 * entries.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

public static class PackageEvents
{
    /// <summary>
    /// nameof of each event class gives the class name, so renaming a class changes its key.
    /// </summary>
    public const string CreatePackage      = nameof(CreatePackageEvent);
    public const string UpdatePackage      = nameof(UpdatePackageEvent);
    public const string DeletePackage      = nameof(DeletePackageEvent);
    public const string DeletePackageReference      = nameof(DeletePackageReferenceEvent);
    public const string ProcessPackages    = nameof(ProcessPackagesEvent);
    public const string ProcessPackage     = nameof(ProcessPackageEvent);
    public const string GetPackageById     = nameof(GetPackageByIdEvent);
    public const string GetFilteredPackages = nameof(GetFilteredPackagesEvent);
    public const string GetPackageCves     = nameof(GetPackageCvesEvent);
    /// <summary>
    /// PackageExchange is the exchange for every entry in Options.
    /// </summary>
    public const string PackageExchange   = "package_events";
    /// <summary>
    /// No entry below uses PackageQueueSuffix; each queue name is written out in full.
    /// </summary>
    public const string PackageQueueSuffix = "_queue";

    /// <summary>
    /// An unknown key throws KeyNotFoundException from the Dictionary indexer.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    /// <summary>
    /// Direct-exchange settings: the queue is non-durable, non-exclusive and not auto-deleted,
    /// per-message QoS is off, and there is no timeout.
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
    /// Same queue settings as the overload above, plus an RPC timeout.
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey, TimeSpan rpcTimeout)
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
            rpcTimeout
        );
    }

    /// <summary>
    /// Only ProcessPackages and ProcessPackage get EventBusOptions.RpcLongTimeout; the other seven
    /// entries have no timeout. A duplicate key would throw during type initialisation.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { CreatePackage, GetDirectEventBusOptions("create_package_queue", PackageExchange, "create_package") },
        { UpdatePackage, GetDirectEventBusOptions("update_package_queue", PackageExchange, "update_package") },
        { DeletePackage, GetDirectEventBusOptions("delete_package_queue", PackageExchange, "delete_package") },
        { DeletePackageReference, GetDirectEventBusOptions("delete_package_reference_queue", PackageExchange, "delete_package_reference") },
        { ProcessPackages, GetDirectEventBusOptions("process_packages_queue", PackageExchange, "process_packages", EventBusOptions.RpcLongTimeout) },
        { ProcessPackage, GetDirectEventBusOptions("process_package_queue", PackageExchange, "process_package", EventBusOptions.RpcLongTimeout) },
        { GetPackageById, GetDirectEventBusOptions("get_package_by_id_queue", PackageExchange, "get_package_by_id") },
        { GetFilteredPackages, GetDirectEventBusOptions("get_filtered_packages_queue", PackageExchange, "get_filtered_packages") },
        { GetPackageCves, GetDirectEventBusOptions("get_package_cves_queue", PackageExchange, "get_package_cves") }
    };
}
