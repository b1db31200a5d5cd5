/*
 * Turns a scheduled-scan DTO and its extension properties into one immutable composite record,
 * translating the DTO's recurrence type into the entity-side enum. The static converter copies the
 * identifiers from the DTO, stamps every timestamp field with the current UTC time, and leaves the
 * name empty and the priority and recurrence-detail fields null. The extension-properties object
 * is handed through as the record's last member.
 */
using Mddso.Common.Data.Entities;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Composites;

public class ScanScheduleCompositeBase 
{
    /// <summary>
    /// Each DateTime.UtcNow is read separately, so the six timestamps can differ by a few ticks. A
    /// recurrence value other than the five mapped ones throws ArgumentOutOfRangeException naming
    /// dto. The interval, weekday and day-of-month fields are always null here, even for a weekly
    /// or monthly pattern.
    /// </summary>
    public static ScanScheduleComposite ConvertToComposite(ScheduledScanDto dto, ScanScheduleExtProps scanScheduleExtProps) => new(
        dto.Id,
        dto.WorkflowId,
        dto.StorageId,
        dto.UserId,
        string.Empty,
        null,
        DateTime.UtcNow,
        DateTime.UtcNow,
        DateTime.UtcNow,
        DateTime.UtcNow,
        dto.RecurrencePattern.Type switch
        {
            RecurrencePatternDto.RecurrencePatternType.Hourly => RecurrencePatternType.Hourly,
            RecurrencePatternDto.RecurrencePatternType.Daily => RecurrencePatternType.Daily,
            RecurrencePatternDto.RecurrencePatternType.Weekly => RecurrencePatternType.Weekly,
            RecurrencePatternDto.RecurrencePatternType.Monthly => RecurrencePatternType.Monthly,
            RecurrencePatternDto.RecurrencePatternType.Minutely => RecurrencePatternType.Minutely,
            _ => throw new ArgumentOutOfRangeException(nameof(dto), "Unknown recurrence pattern type")
        },
        DateTime.UtcNow,
        DateTime.UtcNow,
        null,
        null,
        null,
        null,
        null,
        null,
        scanScheduleExtProps
    );
    /// <summary>
    /// Positional record with value equality. Only NextScanTime among the timestamps is
    /// non-nullable.
    /// </summary>
    public sealed record ScanScheduleComposite(
        string Id,
        string WorkflowId,
        string StorageId,
        string UserId,
        string Name,
        MessagePriority? MessagePriority,
        DateTime? CreatedAt,
        DateTime? LastUpdated,
        DateTime? LastScanTime,
        DateTime NextScanTime,
        RecurrencePatternType RecurrenceType,
        DateTime? StartDate,
        DateTime? TimeToStart,
        int? EveryNumberOfHours,
        int? EveryNumberOfDays,
        int? EveryNumberOfWeeks,
        int? EveryNumberOfMonths,
        IList<DayOfWeek>? DaysOfWeek,
        int? DayOfMonth,
        ScanScheduleExtProps? ScheduleExtProps
    );

    /// <summary>
    /// Every property is optional and init-only. Its WorkflowId is independent of the record's
    /// WorkflowId, and the converter does not reconcile the two.
    /// </summary>
    public sealed class ScanScheduleExtProps
    {
        public string? RepositoryId { get; init; }

        public string? Connection { get; init; }

        public string? Organization { get; init; }

        public string? PackageType { get; init; }

        public string? ProtocolType { get; init; }

        public string? RepositoryName { get; init; }

        public string? RepositoryRevision { get; init; }

        public string? RepositoryReference { get; init; }

        public string? RepositoryType { get; init; }

        public string? RepositoryUrl { get; init; }

        public string? ScanTargetPath { get; init; }

        public string? ServiceName { get; init; }

        public string? TriggeredBy { get; init; }

        public string? VendorType { get; init; }

        public string? WorkflowName { get; init; }

        public string? WorkflowId { get; init; }
    }
}
