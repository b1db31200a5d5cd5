/*
 * Pairs a scan composite with one file and its scan result; the static using brings in
 * ScanCompositeBase's nested ScanComposite.
 */
using static Mddso.Common.Data.Composites.ScanCompositeBase;
using Mddso.Common.Data.Entities.ExtendedEntities;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

[Serializable]
public class ProcessPackageEvent : EventBusInternalMessage
{
    public required ScanComposite      Scan { get; init; }
    public required FileWithScanResult File { get; init; }
}
