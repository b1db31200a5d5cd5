/*
 * Describes a software package by name, version and ecosystem, with metadata such as licences,
 * hashes, vulnerabilities and dependencies, user labels, latest-version info and audit timestamps.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Data.Repositories.Generics;
using jalridex.mdcs.common;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;

#pragma warning disable IDE0130
namespace Mddso.Common.Data.Entities;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class Package : ConcurrentBaseObject, IAuditable
{
    // identity
    public required string Name { get; init; }
    public required string Version { get; init; }
    public required string Ecosystem { get; init; }
    public bool? Archive { get; init; }
    public bool? Executable { get; init; }
    /// <summary>
    /// Uid is required alongside Name, Version and Ecosystem, so an instance cannot be built
    /// without all four.
    /// </summary>
    public required string Uid { get; init; }
    public string? OsName { get; init; }
    public string? OsVersion { get; init; }
    public string? PackageType { get; init; }
    public bool? UpToDate { get; init; }
    public string? Group { get; init; }
    public string? Url { get; init; }
    public string? UpdateFrequency { get; init; }
    public bool? Structured { get; init; }

    // metadata
    public string? Description { get; init; }
    public Licenses? Licenses { get; init; }
    /// <summary>
    /// Repositories and Labels are the only collections with setters, so they can be replaced after
    /// creation; every other collection is init-only.
    /// </summary>
    public List<RepositoryReference>? Repositories { get; set; } // non owner set
    public List<Hash>? Hashes { get; init; }
    public List<Cve>? Vulnerabilities { get; init; }
    public List<Dependency>? Dependencies { get; init; }
    public string? SupplierName { get; init; }
    public DateTime? ReleaseDate { get; init; }

    // user defined data
    public List<PackageLabel>? Labels { get; set; } // non owner set

    public LatestPackageInfo? Latest { get; init; }

    // we do not search in db for this collection
    public override bool ApplySearch(string search) => true;
    /// <summary>
    /// CreatedAt and LastUpdated are settable and nullable, unlike the init-only package data
    /// above.
    /// </summary>
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
}
