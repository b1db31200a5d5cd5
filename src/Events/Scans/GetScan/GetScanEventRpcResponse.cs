/*
 * RPC reply that carries scans as a sequence of ScanDto; it is null if unset.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.Scans.GetScan;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class GetScanEventRpcResponse : RpcResponse
{
    public IEnumerable<ScanDto> Scans { get; init; }
}
