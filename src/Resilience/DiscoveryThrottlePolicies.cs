/*
 * Builds two shared Polly retry pipelines that hold discovery back while work is pending. One
 * retries while a reported pending count is above a configured limit; the other retries while a
 * check returns false. Both back off exponentially with jitter from the configured base delay,
 * retry at most ten times and cap each wait at ten minutes. Once retries run out, the last result
 * is returned, so callers must still check it.
 */
using Mddso.Common.Classes;
using Polly;
using Polly.Retry;

namespace Mddso.Common.Resilience;

public static class DiscoveryThrottlePolicies
{
    public const int MaxRetryAttempts = 10;
    public static readonly TimeSpan MaxDelay = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Built once when the class is first initialised, so the limit and base delay are read from
    /// CommonEnvironmentVariables only at that moment.
    /// </summary>
    public static ResiliencePipeline<int> DiscoveryThrottleMaxPendingFilesPolicy { get; } = DiscoveryThrottleMaxPendingFiles();
    public static ResiliencePipeline<bool> DiscoveryThrottleNoPendingFilesPolicy { get; } = DiscoveryThrottleNoPendingFiles();

    private static ResiliencePipeline<int> DiscoveryThrottleMaxPendingFiles()
    {
        var retryStrategyOptions = GetRetryStrategyOptions(CommonEnvironmentVariables.DiscoveryThrottleFileCount);

        return new ResiliencePipelineBuilder<int>()
            .AddRetry(retryStrategyOptions)
            .Build();
    }

    private static ResiliencePipeline<bool> DiscoveryThrottleNoPendingFiles()
    {
        var retryStrategyOptions = GetRetryStrategyOptionsForNoPendingFiles();

        return new ResiliencePipelineBuilder<bool>()
            .AddRetry(retryStrategyOptions)
            .Build();
    }

    /// <summary>
    /// A count equal to the limit passes: with a limit of 100, a count of 101 is retried and 100
    /// returns at once.
    /// </summary>
    private static RetryStrategyOptions<int> GetRetryStrategyOptions(int maxMessagesInQueue)
    {
        return new RetryStrategyOptions<int>
        {
            ShouldHandle = new PredicateBuilder<int>().HandleResult(messagesInQueue => messagesInQueue > maxMessagesInQueue),
            BackoffType = DelayBackoffType.Exponential,
            UseJitter = true,
            MaxRetryAttempts = MaxRetryAttempts,
            Delay = CommonEnvironmentVariables.DiscoveryThrottleTimeInMilliseconds,
            MaxDelay = MaxDelay
        };
    }

    private static RetryStrategyOptions<bool> GetRetryStrategyOptionsForNoPendingFiles()
    {
        return new RetryStrategyOptions<bool>
        {
            ShouldHandle = new PredicateBuilder<bool>().HandleResult(hasFiles => hasFiles == false),
            BackoffType = DelayBackoffType.Exponential,
            UseJitter = true,
            MaxRetryAttempts = MaxRetryAttempts,
            Delay = CommonEnvironmentVariables.DiscoveryThrottleTimeInMilliseconds,
            MaxDelay = MaxDelay
        };
    }
}
