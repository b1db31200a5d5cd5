/*
 * Holds the state of one cross-domain bundle transfer as it passes between steps. Only the
 * received event is required at creation. The configurations, log context and paths are assigned
 * afterwards and start as null despite their non-nullable types.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Events;
using Mddso.Common.Helpers;

namespace Mddso.Common.Services.Classes;

public class CrossDomainBundleContext
{
    public required CrossDomainBundleReceivedEvent Event { get; init; }
    public HighsideConfiguration HighsideConfig { get; set; } = null!;
    public GlobalHighsideConfiguration GlobalConfig { get; set; } = null!;
    public CrossDomainLogContext LogContext { get; set; } = null!;
    public string BundlePath { get; set; } = null!;
    public string OutputDirectory { get; set; } = null!;
}
