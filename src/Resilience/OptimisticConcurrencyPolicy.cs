using Microsoft.EntityFrameworkCore;
using Polly;
using Polly.Retry;

namespace Mddso.Common.Resilience;

/// <summary>
/// Retries on DbUpdateConcurrencyException up to 15 times, starting near 100ms and growing
/// exponentially, with each wait capped at 2s.
/// </summary>
public static class OptimisticConcurrencyPolicy
{
    private const int MaxRetryAttempts = 15;

    private static readonly TimeSpan BaseDelay = TimeSpan.FromMilliseconds(100);
    private static readonly TimeSpan MaxDelay = TimeSpan.FromMilliseconds(2000);

    public static ResiliencePipeline Pipeline { get; } =
        new ResiliencePipelineBuilder()
            .AddRetry(new RetryStrategyOptions
            {
                ShouldHandle = new PredicateBuilder()
                    .Handle<DbUpdateConcurrencyException>(),
                MaxRetryAttempts = MaxRetryAttempts,
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
                Delay = BaseDelay,
                MaxDelay = MaxDelay
            }).Build();
}
