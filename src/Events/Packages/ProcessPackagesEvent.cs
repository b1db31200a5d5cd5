/*
 * Bus message that carries a whole scan composite and no single file.
 */
using static Mddso.Common.Data.Composites.ScanCompositeBase;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

[Serializable]
public class ProcessPackagesEvent : EventBusInternalMessage
{
    public required ScanComposite Scan { get; init; }
}
