/*
 * Request for a service address, where both the capability filter and the protocol type are
 * optional.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public class GetServiceAddressRpcEvent : EventBusInternalMessage
{ 
    public ServiceCapability? ServiceCapabilities { get; init; }
    public ProtocolType? ProtocolType { get; init; }
}
