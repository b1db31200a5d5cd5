/*
 * Publishes the current telemetry configuration asynchronously; the cancellation token is
 * optional.
 */
namespace Mddso.Common.Telemetry;

public interface ITelemetryReconfigurePublisher
{
    Task PublishCurrent(CancellationToken cancellationToken = default);
}
