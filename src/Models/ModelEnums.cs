namespace Mddso.Common.Models;

/// <summary>
/// Storage protocol. The numbers travel in messages and are stored, and the names are part of queue
/// names, so existing members keep both.
/// </summary>
public enum ProtocolType
{
    DirectFile = 0,
    Archive = 1,
    Git = 2,
    GitLfs = 3
}

/// <summary>
/// Digest that an archive entry is hashed with while it is written to disk.
/// </summary>
public enum HashingAlgorithm
{
    SHA1,
    SHA256,
    MD5
}

/// <summary>
/// Severity of a data-loss-prevention hit; read from JSON as a number or a name.
/// </summary>
public enum HitEntrySeverity
{
    Unknown = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    Critical = 4
}

/// <summary>Outcome of a redaction request on a hit; nothing reads its members yet.</summary>
public enum RedactionStatus
{
}

/// <summary>
/// Where a file of an archive stands: 0 until the extractor lists it as NotExtracted.
/// </summary>
public enum ExtractionStatus
{
    Unknown = 0,
    NotExtracted = 1,
    Skipped = 2,
    Completed = 3,
    Failed = 4
}

/// <summary>Copy choice of a remediation action record; nothing reads its members yet.</summary>
public sealed record CopyRemediation;

/// <summary>Package-delete choice of a remediation action record; nothing reads its members yet.</summary>
public sealed record PackageDeleteRemediation;
