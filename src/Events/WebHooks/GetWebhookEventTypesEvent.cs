/*
 * Request for the webhook event types a storage vendor supports; the reply's list defaults to
 * empty rather than null.
 */
using Mddso.Common.Models;

using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.WebHooks;

[Serializable]
public class GetWebhookEventTypesRequest : EventBusInternalLogMessage
{
    public required VendorType StorageVendor { get; init; }
}

[Serializable]
public class GetWebhookEventTypesResponse : RpcResponse
{
    public IEnumerable<string> SupportedEvents { get; init; } = [];
}
