// Stand-in for the maker's core.infrastructure package: the enums of scans, users and scan pools (stored and sent as numbers).
namespace jalridex.mdss.core.infrastructure;

public enum ScanType
{
    OnDemand = 0,
    RealTime = 1
}

public enum ScanningState
{
    NotStarted = 0,
    Running = 1,
    Paused = 2,
    Completed = 3
}

public enum DiscoveryState
{
    NotStarted = 0
}

public enum RealTimeHandlingType
{
    Default = 0,
    RhtFromAnyStep = 1
}

/// <summary>The default value means an inactive user.</summary>
public enum UserRole
{
    Inactive = 0
}

public enum PasswordHashAlgorithm
{
}

public enum AuthTokenType
{
}

public enum SecureSocketOption
{
    StarttlsWhenAvailable = 0
}

public enum ScanInstanceTypeDto
{
}

public enum FileBlockingStrategy
{
}

public enum ProcessingType
{
}
