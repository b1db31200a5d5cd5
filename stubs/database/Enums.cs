// Stand-in for the maker's database.common package: the enums of the scan engine's rows (stored as numbers).
namespace jalridex.mdss.database.common;

/// <summary>Where a file stands in the scan pipeline. FileState shares these numbers.</summary>
public enum ProcessingState
{
    Available = 0,
    Streaming = 1,
    Processed = 2,
    Completed = 3,
    Failed = 4,
    Cleaned = 5
}

public enum FileState
{
    Available = ProcessingState.Available,
    Processed = ProcessingState.Processed,
    Failed = ProcessingState.Failed,
    Cleaned = ProcessingState.Cleaned
}

public enum ObjectActionStates
{
    Active = 0
}

/// <summary>Overall verdict of a scan result; higher is worse.</summary>
public enum ResultI
{
}

public enum SingleSignOnProvider
{
}

public enum SingleSignOnType
{
}

public enum FileSortOption
{
}

public enum SortingOrder
{
    Ascending = 0
}

public enum OptelCollectorEndpointProtocol
{
    Grpc = 0,
    HttpProtobuf = 1
}
