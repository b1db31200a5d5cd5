/*
 * Gives a flat read model of one scan schedule. It has identity and ownership ids, timing,
 * recurrence settings and repository details. The repository fields are plain properties here, not
 * a nested AdditionalProperties object as on ScanCompositeProjectionSql. Empty supplies a
 * placeholder with every required member filled in.
 */
using Mddso.Common.Data.Entities;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Data.Projections;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public sealed class ScanScheduleCompositeProjectionSql
{
    public required string Id { get; init; }
    public required string WorkflowId { get; init; }
    public required string StorageId { get; init; }
    public required string UserId { get; init; }
    public required string Name { get; init; }
    /// <summary>
    /// The fields from here on record when the schedule was made and changed, when it last ran and
    /// when it runs next. Only NextScanTime is not nullable.
    /// </summary>
    public MessagePriority MessagePriority { get; init; }


    public DateTime? CreatedAt { get; init; }
    public DateTime? LastUpdated { get; init; }
    public DateTime? LastScanTime { get; init; }
    public DateTime NextScanTime { get; init; }
    public RecurrencePatternType? RecurrenceType { get; init; }


    /// <summary>
    /// These nullable fields describe the recurrence. Each one may be absent, so code that reads
    /// them must handle null for whichever interval a schedule does not use.
    /// </summary>
    public DateTime? StartDate { get; init; }
    public DateTime? TimeToStart { get; init; }
    public int? EveryNumberOfHours { get; init; }
    public int? EveryNumberOfDays { get; init; }
    public int? EveryNumberOfWeeks { get; init; }
    public int? EveryNumberOfMonths { get; init; }
    public IList<DayOfWeek>? DaysOfWeek { get; init; }
    public int? DayOfMonth { get; init; }


    /// <summary>
    /// RepositoryId is not nullable, unlike the repository fields after it. Empty sets it to
    /// string.Empty, not null.
    /// </summary>
    public string RepositoryId { get; init; }

    public string? Connection { get; init; }
    public string? Organization { get; init; }
    public string? PackageType { get; init; }
    public string? RepositoryBranch { get; init; }
    public string? RepositoryName { get; init; }
    public string? RepositoryRevision { get; init; }
    public string? RepositoryTag { get; init; }
    public string? RepositoryType { get; init; }
    public string? RepositoryUrl { get; init; }
    public string? ScanTargetPath { get; init; }
    public string? TriggeredBy { get; init; }
    public string? VendorType { get; init; }
    public string? WorkflowName { get; init; }


    /// <summary>
    /// Each read builds a new instance. The required ids and Name are empty strings, NextScanTime
    /// is the current UTC time at that read, and every optional field is null.
    /// </summary>
    public static ScanScheduleCompositeProjectionSql Empty => new()
    {
        Id = string.Empty,
        WorkflowId = string.Empty,
        StorageId = string.Empty,
        UserId = string.Empty,
        Name = string.Empty,
        MessagePriority = MessagePriority.Normal,
        CreatedAt = null,
        LastUpdated = null,
        LastScanTime = null,
        NextScanTime = DateTime.UtcNow,
        RecurrenceType = null,
        StartDate = null,
        TimeToStart = null,
        EveryNumberOfHours = null,
        EveryNumberOfDays = null,
        EveryNumberOfWeeks = null,
        EveryNumberOfMonths = null,
        DaysOfWeek = null,
        DayOfMonth = null,
        RepositoryId = string.Empty,
        Connection = null,
        Organization = null,
        PackageType = null,
        RepositoryBranch = null,
        RepositoryName = null,
        RepositoryRevision = null,
        RepositoryTag = null,
        RepositoryType = null,
        RepositoryUrl = null,
        ScanTargetPath = null,
        TriggeredBy = null,
        VendorType = null,
        WorkflowName = null
    };
}
