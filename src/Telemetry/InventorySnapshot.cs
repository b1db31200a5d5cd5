namespace Mddso.Common.Telemetry;

/// <summary>
/// Current inventory counts, as an <see cref="IInventorySnapshotSource"/> gathers them; a class, so the
/// cache can swap it atomically.
/// </summary>
public sealed class InventorySnapshot
{
    public IReadOnlyList<ConnectionInventory> Connections { get; init; } = [];
    public long ActiveScans { get; init; }
}
