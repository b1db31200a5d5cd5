/*
 * Turns packages from an SBOM overview report into Package entities, and merges a newly mapped
 * Package into a stored one. Source code packages come from the report's top-level list. Container
 * packages come from each step, and ExtractAllPackagesWithSteps pairs each one with its step's
 * SHA256 before MapToPackage converts it. Mapping attaches one RepositoryReference built from the
 * scan, so later merges can collect scan IDs and step hashes across scans. MergePackages keeps the
 * stored package's identity and scalar values, fills gaps from the new one, and merges each
 * collection by a composite key. Vulnerability lists are pruned of entries that another entry
 * names as an alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;
using Mddso.Common.Extensions;
using System.Text.RegularExpressions;
using System.Globalization;
using static Mddso.Common.Data.Composites.ScanCompositeBase;

namespace Mddso.Common.Helpers.Packages;

/// <summary>
/// Helper class for extracting and converting SBOM package information
/// </summary>
public static partial class PackageHelper
{
    /// <summary>
    /// Matches a run of decimal digits; ExtractVulnerabilities keeps only the first such run from
    /// each CWE string.
    /// </summary>
    [GeneratedRegex(@"\d+")]
    private static partial Regex CweRegex();

    /// <summary>
    /// Extracts all packages (both source code and container) from an SBOM report
    /// </summary>
    public static IEnumerable<object> ExtractAllPackages(OverviewReport sbomInfo)
    {
        var allPackages = new List<object>();

        // Add source code packages if they exist
        if (sbomInfo.Packages != null)
        {
            // Top-level packages come first and container packages follow in step order; null
            // steps and steps without packages add nothing.
            allPackages.AddRange(sbomInfo.Packages);
        }

        // Add container packages if they exist
        allPackages.AddRange(sbomInfo.Steps?.SelectMany(step => step?.Packages ?? []).Cast<object>() ?? Array.Empty<object>());

        return allPackages;
    }

    /// <summary>
    /// Extracts all packages with their source SHA256 for container packages
    /// </summary>
    public static List<PackageWithStep> ExtractAllPackagesWithSteps(OverviewReport sbomInfo)
    {
        // Uses the same ordering as ExtractAllPackages, but each package keeps the SHA256 of its
        // step so MapToPackage can record it; top-level packages carry null.
        var packagesWithSteps = new List<PackageWithStep>();

        // Add source code packages (no step SHA256)
        if (sbomInfo.Packages != null)
        {
            packagesWithSteps.AddRange(sbomInfo.Packages.Select(p => new PackageWithStep(p, null)));
        }

        // Add container packages with their step SHA256 values
        if (sbomInfo.Steps != null)
        {
            foreach (var step in sbomInfo.Steps)
            {
                // A null step or a step with no package list is skipped, so the rest of the report
                // is still read.
                if (step?.Packages != null)
                {
                    // The lambda captures the current step; if its Sha256 is null, null reaches
                    // the mapping unchanged.
                    packagesWithSteps.AddRange(step.Packages.Select(p => new PackageWithStep(p, step.Sha256)));
                }
            }
        }

        return packagesWithSteps;
    }

    /// <summary>
    /// Represents a package with the SHA256 of the step it came from
    /// </summary>
    public record PackageWithStep(object Package, string? StepSha256);

    /// <summary>
    /// Converts a source code or container package to a package entity
    /// </summary>
    public static Package MapToPackage(object sourcePackage, ScanComposite scan, string? stepSha256 = null)
    {
        // A scan without an Id is rejected before any mapping, because the Id is stored in the
        // repository reference's ScanIds.
        ArgumentException.ThrowIfNullOrEmpty(scan.Id);

        // Only the two package types are accepted; anything else, including null, falls to the
        // discard arm and throws ArgumentException.
        Package package = sourcePackage switch
        {
            SourceCodePackage sourceCode => MapSourceCodePackage(sourceCode, scan),
            ContainerPackage container => MapContainerPackage(container, scan, stepSha256),
            _ => throw new ArgumentException("Unknown package type")
        };

        // Skip packages with null or empty required fields (Name, Version, Ecosystem are PK)
        if (string.IsNullOrWhiteSpace(package.Name) ||
            string.IsNullOrWhiteSpace(package.Version) ||
            string.IsNullOrWhiteSpace(package.Ecosystem))
        {
            // Name, Version and Ecosystem form the key, so a package missing any of them is
            // returned as null. Callers have to check the result for null before storing it.
            return null!;
        }

        return package;
    }

    /// <summary>
    /// Extracts repository information from scan
    /// </summary>
    public static RepositoryReference ExtractRepository(ScanComposite scan, string? stepSha256 = null) 
    {
        // Throws for a missing scan Id, because that Id becomes the only entry of ScanIds.
        ArgumentException.ThrowIfNullOrEmpty(scan.Id);

        // A missing service name, repository name or repository id becomes the literal Unknown, so
        // references from scans lacking these still share one merge key in MergeRepositories.
        return new RepositoryReference
        {
            Connection = !string.IsNullOrEmpty(scan.ScanExtProps?.ServiceName) ? scan.ScanExtProps.ServiceName : "Unknown",
            Repository = !string.IsNullOrEmpty(scan.ScanExtProps?.RepositoryName) ? scan.ScanExtProps.RepositoryName : "Unknown",
            RepositoryId = !string.IsNullOrEmpty(scan.ScanExtProps?.RepositoryId) ? scan.ScanExtProps.RepositoryId : "Unknown",
            Reference = DetermineRepositoryReference(scan) ?? "Unknown",
            Scanned = scan.StartTime,
            StepSha256s = string.IsNullOrEmpty(stepSha256) ? new List<string>() : new List<string> { stepSha256 }, // Include the source SHA256 for this package
            ScanIds = new List<string> { scan.Id }
        };
    }

    /// <summary>
    /// Returns N/A when the reference is null or empty and otherwise returns the reference itself,
    /// so the result is never null.
    /// </summary>
    private static string? DetermineRepositoryReference(ScanComposite scan)
    {
        if (string.IsNullOrEmpty(scan.ScanExtProps?.RepositoryReference))
            return "N/A"; 
        else
            return scan.ScanExtProps?.RepositoryReference;
    }

    /// <summary>
    /// Maps a SourceCodePackage to a Package entity
    /// </summary>
    private static Package MapSourceCodePackage(SourceCodePackage sourcePackage, ScanComposite scan)
    {
        // The Id is the Base64 of name and version joined by a hyphen, so the same name and
        // version in two ecosystems get the same Id. For example, name lodash at version 4.17.21
        // gets the Base64 of lodash-4.17.21. Hashes come from the package itself, and the
        // repository reference carries no step hash.
        return new Package
        {
            Id = $"{sourcePackage.PackageName}-{sourcePackage.PackageVersion}".EncodeToBase64(),
            Name = sourcePackage.PackageName,
            Version = sourcePackage.PackageVersion,
            Ecosystem = sourcePackage.Ecosystem,
            Archive = sourcePackage.Archive,
            Executable = sourcePackage.Executable,
            Structured = sourcePackage.Structured,
            Description = sourcePackage.Description,
            Uid = sourcePackage.Uid,
            Licenses = ExtractLicensePolicy(sourcePackage.Licenses),
            Latest = sourcePackage.Latest,
            Hashes = ExtractHashes(sourcePackage.Hashes),
            Vulnerabilities = ExtractVulnerabilities(sourcePackage.Vulnerabilities),
            Dependencies = sourcePackage.Dependencies?.ToList(),
            Repositories = [ExtractRepository(scan)],
            // MDDSO portal fields mapped from SourceCodePackage
            SupplierName = sourcePackage.Authors,
            ReleaseDate = ParseDate(sourcePackage.ReleaseDate),
            PackageType = sourcePackage.PackageType,
            UpToDate = sourcePackage.UpToDate,
            Group = sourcePackage.Group,
            Url = sourcePackage.Url,
            UpdateFrequency = sourcePackage.UpdateFrequency?.Label,
        };
    }

    /// <summary>
    /// Maps a ContainerPackage to a Package entity
    /// </summary>
    private static Package MapContainerPackage(ContainerPackage containerPackage, ScanComposite scan, string? stepSha256 = null)
    {
        // Unlike source code packages, a container package stores one hash entry with an empty
        // file name that holds the step SHA256 (empty when no step is given). It also gets a
        // non-null dependency list and OS name and version, and its repository reference records
        // the step SHA256.
        return new Package
        {
            Id = $"{containerPackage.PackageName}-{containerPackage.PackageVersion}".EncodeToBase64(),
            Name = containerPackage.PackageName,
            Version = containerPackage.PackageVersion,
            Ecosystem = containerPackage.Ecosystem,
            Archive = containerPackage.Archive,
            Executable = containerPackage.Executable,
            Structured = containerPackage.Structured,
            Uid = containerPackage.Uid,
            Licenses = ExtractLicensePolicy(containerPackage.Licenses),
            Latest = containerPackage.Latest,
            Hashes = [new Hash { FileName = string.Empty, Sha256 = stepSha256 ?? string.Empty }],
            Vulnerabilities = ExtractVulnerabilities(containerPackage.Vulnerabilities),
            Dependencies = containerPackage.Dependencies?.ToList()?? [],
            Repositories = [ExtractRepository(scan, stepSha256)],
            // MDDSO portal fields mapped from ContainerPackage
            SupplierName = containerPackage.Authors,
            ReleaseDate = ParseDate(containerPackage.ReleaseDate),
            OsName = containerPackage.OsName,
            OsVersion = containerPackage.OsVersion,
            PackageType = containerPackage.PackageType,
            UpToDate = containerPackage.UpToDate,
            Group = containerPackage.Group,
            Url = containerPackage.Url,
            UpdateFrequency = containerPackage.UpdateFrequency?.Label,
        };
    }

    /// <summary>
    /// Extracts vulnerabilities from SBOM vulnerabilities
    /// </summary>
    public static List<Cve> ExtractVulnerabilities(IEnumerable<SbomVulnerability>? vulnerabilities)
    {
        // FixedVersion becomes an empty string when missing. Each CWE keeps only its first digit
        // run, so CWE-79 becomes 79, while a null entry or one without digits becomes an empty
        // string. A null input yields an empty list.
        var cves = vulnerabilities?.Select(vulnerability =>
        {
            return new Cve
            {
                Id = vulnerability.Id,
                Severity = vulnerability.Severity,
                Source = vulnerability.Source,
                FixedVersion = string.IsNullOrEmpty(vulnerability.FixedVersions) ? 
                    "" : vulnerability.FixedVersions,
                Cwes = vulnerability.Cwes != null ?
                    [.. vulnerability.Cwes!.Select(cwe => CweRegex().Match(cwe ?? "").Value)] : [],
                Aliases = vulnerability.Aliases,
                Epss = vulnerability.Epss,
                Ratings = vulnerability.Ratings,
            };
        }).ToList() ?? [];

        // Entries already named as another entry's alias are dropped here, before the package is
        // built.
        return RemoveAliasedVulnerabilities(cves);
    }

    /// <summary>
    /// Drops a vulnerability whose Id appears, ignoring case, in any entry's Aliases, unless it has
    /// aliases of its own. For example, GHSA-1 with aliases [CVE-1] plus CVE-1 with no aliases
    /// leaves only GHSA-1. If CVE-1 also listed GHSA-1, both would stay.
    /// </summary>
    public static List<Cve> RemoveAliasedVulnerabilities(IReadOnlyList<Cve> vulnerabilities)
    {
        if (vulnerabilities.Count == 0)
            return [];

        // Null and empty alias strings are left out so they can never match an Id.
        var aliasedIds = vulnerabilities
            .Where(v => v.Aliases != null)
            .SelectMany(v => v.Aliases)
            .Where(alias => !string.IsNullOrEmpty(alias))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // With no aliases at all nothing can be removed, so a plain copy of the input is returned.
        if (aliasedIds.Count == 0)
            return vulnerabilities.ToList();

        // Surviving entries keep their input order; the Aliases.Any() test keeps every entry that
        // has aliases, even when its own Id is aliased elsewhere.
        return vulnerabilities
            .Where(v => !aliasedIds.Contains(v.Id) || (v.Aliases != null && v.Aliases.Any()))
            .ToList();
    }

    /// <summary>
    /// Extracts license information from SBOM licenses
    /// </summary>
    private static Licenses ExtractLicensePolicy(Licenses? licenses)
    {
        // Always returns a Licenses object with non-null Allowed and Blocked lists of fresh
        // copies, so merges work on copies rather than on the report's objects.
        return new()
        {
            Allowed = licenses?.Allowed?.Select(ExtractLicenseInfo).ToList()??[],
            Blocked = licenses?.Blocked?.Select(ExtractLicenseInfo).ToList() ?? []
        };
    }

    /// <summary>
    /// Copies one license with a new UsageRestriction whose three lists are new and never null; a
    /// missing restriction becomes three empty lists.
    /// </summary>
    private static LicenseInfo ExtractLicenseInfo(LicenseInfo licenseInfo)
    {
        return new LicenseInfo
        {
            Id = licenseInfo.Id,
            Url = licenseInfo.Url,
            Category = licenseInfo.Category,
            UsageRestriction = new UsageRestriction
            {
                Permissions = [.. licenseInfo.UsageRestriction?.Permissions ?? []],
                Conditions = [.. licenseInfo.UsageRestriction?.Conditions ?? []],
                Limitations = [.. licenseInfo.UsageRestriction?.Limitations ?? []]
            }
        };
    }

    /// <summary>
    /// Extracts hashes from SBOM hashes
    /// </summary>
    private static List<Hash> ExtractHashes(IEnumerable<Hash>? hashes)
    {
        // Copies each hash into a new Hash; a null input gives an empty list.
        return hashes?.Select(hash => new Hash
        {
            Sha256 = hash.Sha256,
            FileName = hash.FileName
        }).ToList() ?? [];
    }

    /// <summary>
    /// Merges two packages, combining their data and avoiding duplicates
    /// </summary>
    public static Package MergePackages(Package existingPackage, Package newPackage)
    {
        // Id and the key fields always come from the existing package, and the new package's key
        // is not compared. Scalar fields keep the existing value unless it is null, and Uid is
        // also replaced when it is an empty string. Each collection is merged by its own key in
        // the helpers below.
        return new Package
        {
            Id = existingPackage.Id, // Keep existing ID
            Name = existingPackage.Name,
            Version = existingPackage.Version,
            Ecosystem = existingPackage.Ecosystem,

            // Merge basic properties (prefer existing values, fall back to new ones)
            Archive = existingPackage.Archive ?? newPackage.Archive,
            Executable = existingPackage.Executable ?? newPackage.Executable,
            Uid = !string.IsNullOrEmpty(existingPackage.Uid) ? existingPackage.Uid : newPackage.Uid,
            OsName = existingPackage.OsName ?? newPackage.OsName,
            OsVersion = existingPackage.OsVersion ?? newPackage.OsVersion,
            Latest = existingPackage.Latest ?? newPackage.Latest,

            // Merge collections with duplicate removal
            Hashes = MergeHashes(existingPackage.Hashes, newPackage.Hashes),
            Licenses = MergeLicenses(existingPackage.Licenses, newPackage.Licenses),
            Vulnerabilities = MergeVulnerabilities(existingPackage.Vulnerabilities, newPackage.Vulnerabilities),
            Repositories = MergeRepositories(existingPackage.Repositories, newPackage.Repositories),
            Dependencies = MergeDependencies(existingPackage.Dependencies, newPackage.Dependencies),

            // Merge MDDSO portal fields (prefer existing, fall back to new)
            SupplierName = existingPackage.SupplierName ?? newPackage.SupplierName,
            ReleaseDate = existingPackage.ReleaseDate ?? newPackage.ReleaseDate,
            PackageType = existingPackage.PackageType ?? newPackage.PackageType,
            UpToDate = existingPackage.UpToDate ?? newPackage.UpToDate,
            Group = existingPackage.Group ?? newPackage.Group,
            Url = existingPackage.Url ?? newPackage.Url,
            UpdateFrequency = existingPackage.UpdateFrequency ?? newPackage.UpdateFrequency,
            Structured = existingPackage.Structured ?? newPackage.Structured,
            Description = existingPackage.Description ?? newPackage.Description,
        };
    }

    /// <summary>
    /// Hashes are keyed by SHA256 and file name. Existing entries win and new ones are added.
    /// Duplicate keys inside the existing list make ToDictionary throw ArgumentException.
    /// </summary>
    private static List<Hash> MergeHashes(List<Hash>? existingHashes, List<Hash>? newHashes)
    {
        var existingDict = existingHashes ? 
            .ToDictionary(h => (h.Sha256, h.FileName), h => h) 
            ?? [];

        if (newHashes == null)
            return existingDict.Values.ToList();

        // Add new hashes that don't already exist
        foreach (var newHash in newHashes)
        {
            var key = (newHash.Sha256, newHash.FileName);

            // A new hash equal to one already present is skipped, which also drops repeats within
            // the new list.
            if (!existingDict.TryGetValue(key, out var existingHash))
            {
                existingDict[key] = newHash;
            }
        }

        return existingDict.Values.ToList();
    }

    /// <summary>
    /// When one side is null the other is returned as is, so the result is null when both are null.
    /// </summary>
    private static Licenses MergeLicenses(Licenses? existingLicenses, Licenses? newLicenses)
    {
        if (existingLicenses == null)
            return newLicenses!;
        if (newLicenses == null)
            return existingLicenses;

        // Check if new allowed licenses shouldn't be blocked (if they currently are in existing blocked)
        var allowedLicenses = (existingLicenses.Allowed ?? []).ToList();

        // Check if new blocked licenses shouldn't be allowed (if they currently are in existing allowed)
        var blockedLicenses = (existingLicenses.Blocked ?? []).ToList();

        // Remove from blocked any licenses that are now allowed
        foreach (var newAllowedLicense in newLicenses.Allowed ?? [])
        {
            // New information wins on conflicts: a newly allowed license leaves the existing
            // blocked list, and a newly blocked one leaves the existing allowed list. Example:
            // existing allowed [MIT] and blocked [GPL], with new allowed [GPL], gives allowed
            // [MIT, GPL] and blocked [].
            blockedLicenses.RemoveAll(blocked => blocked.Id == newAllowedLicense.Id);
        }

        // Remove from allowed any licenses that are now blocked
        foreach (var newBlockedLicense in newLicenses.Blocked ?? [])
        {
            allowedLicenses.RemoveAll(allowed => allowed.Id == newBlockedLicense.Id);
        }

        // Merge the lists while preserving the corrected ones
        return new Licenses
        {
            Allowed = MergeLicenseInfo(allowedLicenses, newLicenses.Allowed),
            Blocked = MergeLicenseInfo(blockedLicenses, newLicenses.Blocked)
        };
    }

    /// <summary>
    /// Licenses are keyed by Id, and a duplicate Id in the existing list makes ToDictionary throw.
    /// For a matching Id, Url and Category stay from the existing entry unless null. Each
    /// restriction list stays unless it is null or empty, in which case the new one is used.
    /// </summary>
    private static List<LicenseInfo> MergeLicenseInfo(List<LicenseInfo>? existingLicenseInfo, IEnumerable<LicenseInfo>? newLicenseInfo)
    {
        var existingLicenseInfoDict = existingLicenseInfo?.ToDictionary(l => l.Id, l => l)
            ?? new Dictionary<string, LicenseInfo>();

        if (newLicenseInfo == null)
            return existingLicenseInfoDict.Values.ToList();

        // Merge license info and usage restrictions
        foreach (var licenseInfo in newLicenseInfo)
        {
            var key = licenseInfo.Id;

            if (existingLicenseInfoDict.TryGetValue(key, out LicenseInfo? existingLicenseInfoValue))
            {
                // License already exists, keep existing non-empty usage restrictions and fill the rest from the new one
                var existingRestriction = existingLicenseInfoDict[key].UsageRestriction;

                var mergedLicenseInfo = new LicenseInfo 
                { 
                    Id = key, 
                    // Merge license properties (prefer existing values, fall back to new ones)
                    Url = existingLicenseInfoDict[key].Url ?? licenseInfo.Url,
                    Category = existingLicenseInfoDict[key].Category ?? licenseInfo.Category,

                    UsageRestriction = new UsageRestriction
                    {
                        Permissions = existingRestriction?.Permissions is { } && existingRestriction.Permissions.Any()
                            ? existingRestriction.Permissions
                            : licenseInfo.UsageRestriction?.Permissions,
                        Conditions = existingRestriction?.Conditions is { } && existingRestriction.Conditions.Any()
                            ? existingRestriction.Conditions
                            : licenseInfo.UsageRestriction?.Conditions,
                        Limitations = existingRestriction?.Limitations is { } && existingRestriction.Limitations.Any()
                            ? existingRestriction.Limitations
                            : licenseInfo.UsageRestriction?.Limitations
                    }
                };

                // The merged copy replaces the dictionary entry, so the stored LicenseInfo objects
                // are not changed in place.
                existingLicenseInfoDict[key] = mergedLicenseInfo;
            }
            else
            {
                // New license, add it
                existingLicenseInfoDict[key] = licenseInfo;
            }
        }

        return existingLicenseInfoDict.Values.ToList();
    }

    /// <summary>
    /// Vulnerabilities are keyed by Id, fixed version, severity, source and the comma-joined CWE
    /// list, so the same Id with a different severity or CWE set stays as a separate entry.
    /// Duplicate keys within the existing list make ToDictionary throw.
    /// </summary>
    private static List<Cve> MergeVulnerabilities(List<Cve>? existingVulnerabilities, List<Cve>? newVulnerabilities)
    {
        var existingDict = existingVulnerabilities?.ToDictionary(v => (v.Id, v.FixedVersion, v.Severity, v.Source, string.Join(",", v.Cwes ?? Array.Empty<string>())), v => v)
            ?? new Dictionary<(string, string, Severity, string, string), Cve>();

        foreach (var newVuln in newVulnerabilities ?? new List<Cve>())
        {
            var key = (newVuln.Id, newVuln.FixedVersion, newVuln.Severity, newVuln.Source, string.Join(",", newVuln.Cwes ?? Array.Empty<string>()));

            if (existingDict.TryGetValue(key, out var existingVuln))
            {
                // A matching entry is rebuilt only when the new one can fill an empty Epss,
                // Ratings or Aliases; otherwise the existing entry stays as it is.
                if (HasNewVulnerabilityData(existingVuln, newVuln))
                {
                    // Key fields stay from the existing entry. Each enrichment field keeps the
                    // existing value and takes the new one only where the existing one is null, or
                    // empty in the case of Ratings.
                    existingDict[key] = new Cve
                    {
                        Id = existingVuln.Id,
                        FixedVersion = existingVuln.FixedVersion,
                        Severity = existingVuln.Severity,
                        Source = existingVuln.Source,
                        Cwes = existingVuln.Cwes,
                        Aliases = existingVuln.Aliases ?? newVuln.Aliases,
                        Epss = existingVuln.Epss ?? newVuln.Epss,
                        Ratings = existingVuln.Ratings is { Count: > 0 } ? existingVuln.Ratings : newVuln.Ratings
                    };
                }
            }
            else
            {
                existingDict[key] = newVuln;
            }
        }

        // Alias pruning runs again because the merge may add an entry that names another entry's
        // Id as an alias.
        return RemoveAliasedVulnerabilities(existingDict.Values.ToArray());
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this is true when any one of three gaps (Epss,
    /// Ratings or Aliases) can be filled from the incoming entry.
    /// </summary>
    private static bool HasNewVulnerabilityData(Cve existing, Cve incoming)
    {
        return existing.Epss == null && incoming.Epss != null
            || existing.Ratings is null or { Count: 0 } && incoming.Ratings is { Count: > 0 }
            || existing.Aliases == null && incoming.Aliases != null;
    }

    /// <summary>
    /// This overload handles dependency vulnerabilities with the same five-part key, but uses the
    /// raw FixedVersions string. It skips null entries on both sides, keeps existing entries
    /// unchanged and does no alias pruning. Duplicate keys in the existing list make ToDictionary
    /// throw.
    /// </summary>
    private static IList<SbomVulnerability> MergeVulnerabilities(IList<SbomVulnerability>? existingVulnerabilities, IList<SbomVulnerability>? newVulnerabilities)
    {
        var existingDict = existingVulnerabilities?.Where(v => v != null)
            .ToDictionary(v => (v.Id, v.FixedVersions, v.Severity, v.Source, v.Cwes == null ? string.Empty : string.Join(",", v.Cwes)), v => v)
            ?? [];

        if (newVulnerabilities == null)
        {
            var result = new List<SbomVulnerability>(existingDict.Values.Count);
            foreach (var item in existingDict.Values)
            {
                result.Add(item);
            }
            return result;
        }

        foreach (var newVuln in newVulnerabilities)
        {
            if (newVuln == null) continue;
            
            var key = (newVuln.Id, newVuln.FixedVersions, newVuln.Severity, newVuln.Source, 
                newVuln.Cwes == null ? string.Empty : string.Join(",", newVuln.Cwes));

            // The first occurrence wins, so a repeat within the new list is skipped as well.
            if (!existingDict.TryGetValue(key, out _))
            {
                existingDict[key] = newVuln;
            }
        }

        var mergedResult = new List<SbomVulnerability>(existingDict.Values.Count);
        foreach (var item in existingDict.Values)
        {
            mergedResult.Add(item);
        }
        return mergedResult;
    }

    /// <summary>
    /// Dependencies are keyed by ecosystem, name, version and group. A matching dependency is not
    /// replaced; the new vulnerabilities are merged into it in place, so the existing package's
    /// Dependency object is modified.
    /// </summary>
    private static List<Dependency> MergeDependencies(List<Dependency>? existingDependencies, List<Dependency>? newDependencies)
    {
        var existingDict = existingDependencies?.ToDictionary(d => (d.Ecosystem, d.PackageName, d.PackageVersion, d.Group), d => d)
            ?? [];

        if (newDependencies == null)
            return existingDict.Values.ToList();

        foreach (var newDep in newDependencies)
        {
            var key = (newDep.Ecosystem, newDep.PackageName, newDep.PackageVersion, newDep.Group);

            if (existingDict.TryGetValue(key, out var existingDep))
            {
                // Merge vulnerabilities in dependency
                existingDep.Vulnerabilities = MergeVulnerabilities(existingDep.Vulnerabilities, newDep.Vulnerabilities);
            }
            else
            {
                // The new Dependency object itself is stored, so it is shared with the new
                // package.
                existingDict[key] = newDep;
            }
        }

        return existingDict.Values.ToList();
    }

    /// <summary>
    /// References are keyed by connection, repository, repository id and reference, which
    /// ExtractRepository fills with Unknown or N/A rather than null.
    /// </summary>
    private static List<RepositoryReference> MergeRepositories(List<RepositoryReference>? existingRepositories, List<RepositoryReference>? newRepositories)
    {
        var existingDict = existingRepositories?.ToDictionary(r => (r.Connection, r.Repository, r.RepositoryId, r.Reference), r => r)
            ?? [];

        if (newRepositories == null)
            return existingDict.Values.ToList();

        foreach (var newRepo in newRepositories)
        {
            var key = (newRepo.Connection, newRepo.Repository, newRepo.RepositoryId, newRepo.Reference);

            if (existingDict.TryGetValue(key, out var existingRepo))
            {
                // Update scanned time and merge scan/step IDs
                existingRepo.Scanned = newRepo.Scanned;
                // On a match the existing object is changed in place: Scanned takes the new time,
                // and scan IDs and step hashes are unioned without repeats. Both lists must be
                // non-null, which ExtractRepository ensures for the references it builds.
                existingRepo.ScanIds = existingRepo.ScanIds.Union(newRepo.ScanIds).ToList();
                existingRepo.StepSha256s = existingRepo.StepSha256s.Union(newRepo.StepSha256s).ToList();
            }
            else
            {
                existingDict[key] = newRepo;
            }
        }

        return existingDict.Values.ToList();
    }

    /// <summary>
    /// Tries the fixed formats first with the invariant culture, so English month names such as Mar
    /// or March are expected, then falls back to a general invariant parse. Blank or unparseable
    /// input gives null rather than an error.
    /// </summary>
    private static DateTime? ParseDate(string? releaseDate)
    {
        if (string.IsNullOrWhiteSpace(releaseDate))
            return null;

        if (DateTime.TryParseExact(releaseDate, ReleaseDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate))
            return parsedDate;

        if (DateTime.TryParse(releaseDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fallbackDate))
            return fallbackDate;

        return null;
    }

    /// <summary>
    /// Covers abbreviated and full month names with one- or two-digit days, plus year-month-day
    /// with dashes.
    /// </summary>
    private static readonly string[] ReleaseDateFormats =
    [
        "MMM dd, yyyy", "MMM d, yyyy", "MMMM dd, yyyy", "MMMM d, yyyy", "yyyy-MM-dd"
    ];
}
