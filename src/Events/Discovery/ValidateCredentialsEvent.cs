/*
 * Asks for credentials to be checked for a vendor and protocol, with either credential field
 * optional.
 */
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public class ValidateCredentialsEvent : EventBusInternalMessage
{
    public required ProtocolType ProtocolType { get; set; }
    public string? Credentials { get; set; }
    public string? ContentOfCredentialsFile { get; set; }
    public required VendorType VendorType { get; set; }
}
