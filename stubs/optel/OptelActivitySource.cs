// Stand-in for the maker's optel package: the service's own ActivitySource, which the telemetry manager traces.
using System.Diagnostics;

namespace jalridex.optel;

public interface IOptelActivitySource
{
    ActivitySource GetActivitySource();
}

public sealed class OptelActivitySource(string name) : IOptelActivitySource, IDisposable
{
    private readonly ActivitySource _activitySource = new(name);

    public ActivitySource GetActivitySource() => _activitySource;

    public void Dispose() => _activitySource.Dispose();
}
