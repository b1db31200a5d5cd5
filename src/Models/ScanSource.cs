using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Models;

/// <summary>
/// Represents a DevOps service and its associated repositories
/// </summary>
public sealed record ScanSource
{
    /// <summary>
    /// Replaces the generated copy constructor used by with-expressions. The attribute lets it run
    /// without setting the required members again.
    /// </summary>
    [SetsRequiredMembers]
    private ScanSource(ScanSource original)
    {
        // This is a shallow copy, so a copy shares the same Repositories sequence as the original.
        ServiceId = original.ServiceId;
        ServiceName = original.ServiceName;
        Repositories = original.Repositories;
    }

    public ScanSource()
    {
    }
    /// <summary>
    /// The unique identifier used for the DevOps service
    /// </summary>
    public required string ServiceId { get; init; }

    /// <summary>
    /// The name used for the DevOps service
    /// </summary>
    public required string ServiceName { get; init; }

    /// <summary>
    /// The repositories associated with the DevOps service
    /// </summary>
    public required IEnumerable<RepositoryInfo> Repositories { get; set; }
}
