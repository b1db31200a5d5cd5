/*
 * Asynchronously gathers an InventorySnapshot, honouring the given cancellation token.
 */
namespace Mddso.Common.Telemetry;

public interface IInventorySnapshotSource
{
    Task<InventorySnapshot> Gather(CancellationToken cancellationToken);
}
