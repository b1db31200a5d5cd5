/*
 * Carries one row of the file aggregate query: plain columns, precomputed boolean flags, and raw
 * JSON strings. Each JSON-backed property deserializes its string on first read and caches the
 * result in a private field, so later reads reuse the same list. Setting a JSON string clears its
 * matching cache, so a value assigned in an initializer is never hidden by an earlier parse. The
 * four list properties fall back to an empty list, while Steps can return null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Text.Json;
using jalridex.mdss.database.common;
using Mddso.Common.Models;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Entities.ExtendedEntities;


/// <summary>
/// Projection class for file aggregate query results
/// </summary>
public sealed record FileAggregateProjection
{
    // Required database properties
    public required string Id { get; init; }
    public required string? ScanResultId { get; init; }
    public required string Name { get; init; }
    public required string Path { get; init; }
    public required string? PathForDisplay { get; init; }
    public required long Size { get; init; }
    public required string Hash { get; init; }
    public required ProcessingState ProcessingState { get; init; }
    public required DateTime? StartTime { get; init; }
    
    // Required aggregate properties
    public required bool IsArchive { get; init; }
    public required bool HasCoreResult { get; init; }
    public required bool IsMalware { get; init; }
    public required bool HasSecrets { get; init; }
    public required bool IsBlocked { get; init; }
    public required bool IsVulnerable { get; init; }
    
    // JSON properties from database (nullable)
    public required string? VulnerabilitiesJson { get; init { field = value; _vulnerabilities = null; } }
    /// <summary>
    /// The init body stores the string through the field keyword and nulls the cache, so the
    /// getter's null test makes the next read parse the new value.
    /// </summary>
    public required string? DependencyVulnerabilitiesJson { get; init { field = value; _dependencyVulnerabilities = null; } }
    public required string? AllowedLicensesJson { get; init { field = value; _allowedLicenses = null; } }
    public required string? BlockedLicensesJson { get; init { field = value; _blockedLicenses = null; } }
    /// <summary>
    /// Unlike the other JSON columns this one is not required, and it resets a flag rather than a
    /// list because a parsed Steps value may be null.
    /// </summary>
    public string? StepsJson { get; init { field = value; _stepsParsed = false; } }
    
    // Lazy-loaded deserialized properties
    private IReadOnlyList<SbomVulnerability>? _vulnerabilities;
    private IReadOnlyList<SbomVulnerability>? _dependencyVulnerabilities;
    private IReadOnlyList<LicenseInfo>? _allowedLicenses;
    private IReadOnlyList<LicenseInfo>? _blockedLicenses;
    private IReadOnlyList<SbomStep>? _steps;
    /// <summary>
    /// Needed because _steps being null cannot tell "not parsed yet" apart from a parse that
    /// produced null.
    /// </summary>
    private bool _stepsParsed = false;
    
    /// <summary>
    /// NotMapped keeps Entity Framework from treating the computed list as a column; only the JSON
    /// strings come from the query.
    /// </summary>
    [NotMapped]
    public IReadOnlyList<SbomVulnerability> Vulnerabilities
    {
        get
        {
            if (_vulnerabilities == null)
            {
                // Null or empty JSON gives an empty list, and the JSON text null deserializes to
                // null, which ?? also turns into an empty list; malformed JSON throws
                // JsonException on this first read.
                _vulnerabilities = !string.IsNullOrEmpty(VulnerabilitiesJson)
                    ? JsonSerializer.Deserialize<List<SbomVulnerability>>(VulnerabilitiesJson) ?? new()
                    : new();
            }
            return _vulnerabilities;
        }
    }
    
    [NotMapped]
    public IReadOnlyList<SbomVulnerability> DependencyVulnerabilities
    {
        get
        {
            if (_dependencyVulnerabilities == null)
            {
                _dependencyVulnerabilities = !string.IsNullOrEmpty(DependencyVulnerabilitiesJson)
                    ? JsonSerializer.Deserialize<List<SbomVulnerability>>(DependencyVulnerabilitiesJson) ?? new()
                    : new();
            }
            return _dependencyVulnerabilities;
        }
    }
    
    [NotMapped]
    public IReadOnlyList<LicenseInfo> AllowedLicenses
    {
        get
        {
            if (_allowedLicenses == null)
            {
                _allowedLicenses = !string.IsNullOrEmpty(AllowedLicensesJson)
                    ? JsonSerializer.Deserialize<List<LicenseInfo>>(AllowedLicensesJson) ?? new()
                    : new();
            }
            return _allowedLicenses;
        }
    }
    
    [NotMapped]
    public IReadOnlyList<LicenseInfo> BlockedLicenses
    {
        get
        {
            if (_blockedLicenses == null)
            {
                _blockedLicenses = !string.IsNullOrEmpty(BlockedLicensesJson)
                    ? JsonSerializer.Deserialize<List<LicenseInfo>>(BlockedLicensesJson) ?? new()
                    : new();
            }
            return _blockedLicenses;
        }
    }
    
    [NotMapped]
    public IReadOnlyList<SbomStep>? Steps
    {
        get
        {
            if (!_stepsParsed) {
                // An empty StepsJson or a JSON null leaves _steps null, and setting the flag below
                // stops that case from being parsed again on every read.
                _steps = string.IsNullOrEmpty(StepsJson)
                    ? null
                    : JsonSerializer.Deserialize<List<SbomStep>>(StepsJson);
                _stepsParsed = true;
            }
            return _steps;
        }
    }
}
