/*
 * Starts telemetry asynchronously; the cancellation token is optional and defaults to none.
 */
namespace Mddso.Common.Telemetry;

public interface ITelemetryBootstrapper
{
    Task StartAsync(CancellationToken cancellationToken = default);
}
