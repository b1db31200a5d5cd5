/*
 * Gives a read model of one scan as stored in the "scans" table. It joins the flat scan fields
 * with an optional linked ScanSchedule and ScanStatistics. Repository and workflow details live in
 * the nested AdditionalProperties. The pass-through properties read from it and give null when it
 * is missing, and ScanExtensionEntityTypeConfiguration maps it as a JSON column.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;
namespace Mddso.Common.Data.Projections;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public sealed class ScanCompositeProjectionSql : BaseObject
{
    public string Name { get; init; }

    public DiscoveryState DiscoveryState { get; init; }
    public ScanningState ScanningState { get; init; }
    public ScanType ScanType { get; init; }
    public DateTime StartTime { get; init; }
    public DateTime StopTime { get; init; }
    public string? ExecutionId { get; init; }
    public List<string>? Errors { get; init; }
    public MessagePriority Priority { get; init; }

    public bool RealTimeIsEnabled { get; init; }
    public DateTime RealTimeStartDate { get; init; }
    public RealTimeHandlingType RealTimeHandlingType { get; init; }

    public string StorageId { get; init; }
    public string? ScanScheduleId { get; init; }
    public string UserId { get; init; }
    public string? TenantId { get; init; }
    public ScanSchedule? ScanSchedule { get; init; }

    /// <summary>
    /// Each read builds a new instance. StartTime, StopTime and RealTimeStartDate take the current
    /// UTC time at that moment, so two reads differ. ScanType is set to its zero value.
    /// </summary>
    public static ScanCompositeProjectionSql Empty => new()
    {
        Id = string.Empty,
        Name = string.Empty,
        DiscoveryState = DiscoveryState.NotStarted,
        ScanningState = ScanningState.NotStarted,
        ScanType = 0,
        StartTime = DateTime.UtcNow,
        StopTime = DateTime.UtcNow,
        ExecutionId = null,
        Errors = null,
        Priority = MessagePriority.Normal,
        RealTimeIsEnabled = false,
        RealTimeStartDate = DateTime.UtcNow,
        RealTimeHandlingType = RealTimeHandlingType.Default,
        StorageId = null,
        ScanScheduleId = null,
        UserId = null,
        TenantId = null,
        ScanSchedule = null
    };
    /// <summary>
    /// Every instance matches any search text. QueryableExtensions.ApplySearch therefore keeps all
    /// rows of this type when a search is given.
    /// </summary>
    public override bool ApplySearch(string search) => true;

    public string? RepositoryId => AdditionalProperties?.RepositoryId;
    public string? RepositoryName => AdditionalProperties?.RepositoryName;
    public string? RepositoryReference => AdditionalProperties?.RepositoryReference;
    public string? RepositoryRevision => AdditionalProperties?.RepositoryRevision;
    public string? RepositoryType => AdditionalProperties?.RepositoryType;
    public string? PackageType => AdditionalProperties?.PackageType;
    /// <summary>
    /// The setter writes through only when AdditionalProperties exists. With no
    /// AdditionalProperties, a value given here is dropped, and the getter still returns null.
    /// </summary>
    public string? ScanTargetPath
    {
        get => AdditionalProperties?.ScanTargetPath;
        set
        {
            if (AdditionalProperties != null)
            {
                AdditionalProperties.ScanTargetPath = value;
            }
        }
    }
    public string? Organization => AdditionalProperties?.Organization;
    public string? ServiceName => AdditionalProperties?.ServiceName;
    public string? ProtocolType => AdditionalProperties?.ProtocolType;
    public string? WorkflowId => AdditionalProperties?.WorkflowId;
    public string? WorkflowName => AdditionalProperties?.WorkflowName;
    /// <summary>
    /// The new modifier hides an inherited member of the same name, so code that sees the object as
    /// BaseObject uses the base member, not this one.
    /// </summary>
    public new string? ScanPartition { get; init; }
    public AdditionalProperties? AdditionalProperties { get; set; }
    public ScanStatistics? ScanStatistics { get; set; }
}
