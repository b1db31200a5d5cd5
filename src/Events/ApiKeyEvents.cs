using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Routing of the API-key lookup RPC, by event name; the names follow the accounts routes' pattern.
/// </summary>
public static class ApiKeyEvents
{
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { "GetApiKeysRpcEvent", StoragesEvents.GetDirectEventBusOptions("get_api_keys_queue", "api_keys", "get_api_keys") }
    };

    /// <summary>
    /// Throws KeyNotFoundException for keys not registered in Options.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];
}
