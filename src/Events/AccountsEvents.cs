using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Routing of the account service's RPCs, looked up by event name. The account-db-query route is the
/// one MdssRemediationsEvents also names; the others follow its pattern.
/// </summary>
public static class AccountsEvents
{
    private const string AccountsExchange = "accounts";

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { "AddAccountEvent", Direct("add_account") },
        { "UpdateAccountEvent", Direct("update_account") },
        { "DeleteAccountEvent", Direct("delete_account") },
        { "AccountDbQueryEvent", Direct("account_db_query") },
        { "EnumerateAccountAvailableStorageUnitsRequestEvent", Direct("enumerate_account_available_storage_units") }
    };

    /// <summary>
    /// Throws KeyNotFoundException for keys not registered in Options.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    private static EventBusOptions Direct(string routingKey) =>
        StoragesEvents.GetDirectEventBusOptions($"{routingKey}_queue", AccountsExchange, routingKey);
}
