using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Models;

/// <summary>
/// Represents a source code repository
/// </summary>
[Serializable]
public sealed record RepositoryInfo
{
    /// <summary>
    /// Replaces the generated copy constructor used by with-expressions. A new property must be
    /// copied here, or copies get its default value.
    /// </summary>
    [SetsRequiredMembers]
    private RepositoryInfo(RepositoryInfo original)
    {
        RepositoryId = original.RepositoryId;
        RepositoryName = original.RepositoryName;
        Type = original.Type;
        Connection = original.Connection;
        PackageType = original.PackageType;
        Organization = original.Organization;
        Registry = original.Registry;
        // This is a shallow copy, so original and copy share the same ReferencesToScan sequence.
        ReferencesToScan = original.ReferencesToScan;
    }

    /// <summary>
    /// Declaring the copy constructor removes the implicit parameterless one. This restores
    /// construction through object initializers.
    /// </summary>
    public RepositoryInfo()
    {
    }
    /// <summary>
    /// The unique identifier created from the DevOps service tool
    /// </summary>
    public required string RepositoryId { get; set; }

    /// <summary>
    /// The name of the repository
    /// </summary>
    public required string RepositoryName { get; set; }

    /// <summary>
    /// The type of repository (Azure, BitBucket, GitHub)
    /// </summary>
    public string? Type { get; set; }

    /// <summary>
    /// The connection information used to connect to the DevOps service to connect to a repository
    /// </summary>
    public string? Connection { get; set; }

    /// <summary>
    /// Software ecosystem: NuGet, NPM, etc.
    /// </summary>
    public string? PackageType { get; set; }

    /// <summary>
    /// An organization name useful in scoping the scan if the repositoryName is not specific enough 
    /// </summary>
    public string? Organization { get; set; }

    /// <summary>
    /// The package registry URL to scan if not determined through metadata supplied in the build
    /// </summary>
    public string? Registry { get; set; }

    /// <summary>
    /// The references (branches, tags) to scan if not all will be scanned
    /// </summary>
    public IEnumerable<string>? ReferencesToScan { get; set; }
}
