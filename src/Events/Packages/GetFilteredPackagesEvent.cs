/*
 * Package query in which every filter is optional and init-only; Severities and LicenseRisks can
 * each hold several values.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

[Serializable]
public class GetFilteredPackagesEvent : EventBusInternalMessage
{
    public string? Name { get; init; }
    public string? Version { get; init; }
    public List<string>? Severities { get; init; }
    public List<string>? LicenseRisks { get; init; }
    public string? Connection { get; init; }
    public string? Repository { get; init; }
    public string? Reference { get; init; }
    public string? ScanId { get; init; }
    public string? Search { get; init; }
}
