using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Tells the connectors that a scan was stopped. Its subscribers read no member of it, so it carries none
/// here; what else the publisher sends is ignored when it is read.
/// </summary>
public sealed class ScanStoppedEvent : EventBusInternalMessage;
