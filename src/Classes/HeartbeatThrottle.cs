/*
 * Limits heartbeat updates: ShouldUpdate returns true at most once per
 * CommonEnvironmentVariables.HeartbeatInterval, counted from construction or from the last true
 * result.
 */
using System.Diagnostics;

namespace Mddso.Common.Classes;

public readonly struct HeartbeatThrottle
{
    private readonly Stopwatch stopwatch;

    public HeartbeatThrottle()
    {
        stopwatch = Stopwatch.StartNew();
    }

    public bool ShouldUpdate()
    {
        if (stopwatch.Elapsed < CommonEnvironmentVariables.HeartbeatInterval)
        {
            return false;
        }

        stopwatch.Restart();
        return true;
    }
}
