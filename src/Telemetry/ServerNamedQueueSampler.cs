namespace Mddso.Common.Telemetry;

using OpenTelemetry.Trace;

/// <summary>
/// Drops spans whose name refers to a RabbitMQ server-named queue (<c>amq.gen-*</c>). These ephemeral,
/// per-connection queue names would otherwise give unbounded span-name cardinality. All other spans
/// are delegated to the inner sampler.
/// </summary>
internal sealed class ServerNamedQueueSampler(Sampler inner) : Sampler
{
    private const string ServerNamedQueuePrefix = "amq.gen";

    public override SamplingResult ShouldSample(in SamplingParameters samplingParameters)
    {
        // Ordinal Contains matches "amq.gen" anywhere in the name, not only at the start.
        if (!samplingParameters.Name.Contains(ServerNamedQueuePrefix, StringComparison.Ordinal))
        {
            return inner.ShouldSample(in samplingParameters);
        }

        // Drop is final here; the inner sampler is never consulted for these spans.
        return new SamplingResult(SamplingDecision.Drop);
    }
}
