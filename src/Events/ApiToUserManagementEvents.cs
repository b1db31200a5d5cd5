/*
 * Maps the user-query event name to its options on the "user" direct exchange through a fixed,
 * one-entry lookup table built at type load.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

internal class ApiToUserManagementEvents
{
    internal const string UserExchange = "user";
    internal const string GetUsers = "GetUsersEvent";

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { GetUsers, GetDirectEventBusOptions("get_users_queue", UserExchange, "get_users") }
    };

    /// <summary>
    /// Any key other than GetUsers throws KeyNotFoundException from the dictionary indexer.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    /// <summary>
    /// RpcTimeout is not passed, so the EventBusOptions constructor's default for it applies.
    /// </summary>
    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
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
