/*
 * Defines a recurring scan schedule tied to a workflow, a storage id and a user, and maps it to
 * the scheduled_scans table. It carries the last and next scan times, a recurrence type and
 * optional interval fields, with the days of the week stored as a jsonb list. Each schedule can be
 * linked to many scan projections through their ScanScheduleId.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Projections;
using jalridex.mdcs.common;

namespace Mddso.Common.Data.Entities
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
    public sealed class ScanSchedule : IAuditable
    {
        public required string Id { get; init; }
        public required string WorkflowId { get; init; }

        /// <summary>
        /// The property is declared nullable but initialized with null!. It stays null unless EF
        /// Core loads the workflow.
        /// </summary>
        public Workflow? Workflow { get; init; } = null!;
        public required string StorageId { get; init; }
        public required string UserId { get; init; }
        public required string Name { get; init; }
        public MessagePriority Priority { get; init; }

        public DateTime? CreatedAt { get; set; }
        public DateTime? LastUpdated { get; set; }

        //Schedule's information
        public required DateTime? LastScanTime { get; init; }
        public required DateTime NextScanTime { get; init; }
        public required RecurrencePatternType RecurrenceType { get; init; }
        public DateTime? StartDate { get; init; }
        public DateTime? TimeToStart { get; init; }
        public int? EveryNumberOfHours { get; init; }
        public int? EveryNumberOfDays { get; init; }
        /// <summary>
        /// Unlike the neighbouring fields, this one has a setter, so it can be changed after
        /// construction while the other recurrence fields are fixed once initialized.
        /// </summary>
        public int? EveryNumberOfWeeks { get; set; }
        public int? EveryNumberOfMonths { get; init; }
        public IList<DayOfWeek>? DaysOfWeek { get; init; }
        public int? DayOfMonth { get; init; }

        //Navigation properties
        public ICollection<ScanCompositeProjectionSql>? Scans { get; init; } = [];
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
    internal class ScanScheduleEntityTypeConfiguration : IEntityTypeConfiguration<ScanSchedule>
    {
        public void Configure(EntityTypeBuilder<ScanSchedule> builder)
        {
            //Configure table
            builder.ToTable("scheduled_scans");

            //Primary Key
            builder.HasKey(x => x.Id);

            //Configure Properties
            builder.Property(x => x.Id);
            // These properties do not call IsRequired, so nullability follows EF Core conventions:
            // with nullable reference types enabled, non-nullable strings map to NOT NULL columns.
            builder.Property(x => x.WorkflowId);
            builder.Property(x => x.StorageId);
            builder.Property(x => x.UserId);
            builder.Property(x => x.Name);
            builder.Property(x => x.Priority);
            builder.Property(x => x.CreatedAt).IsRequired();
            builder.Property(x => x.LastUpdated).IsRequired();

            //Schedule properties
            builder.Property(x => x.LastScanTime);
            builder.Property(x => x.NextScanTime);
            builder.Property(x => x.RecurrenceType);
            builder.Property(x => x.StartDate);
            builder.Property(x => x.TimeToStart);
            builder.Property(x => x.EveryNumberOfHours);
            builder.Property(x => x.EveryNumberOfDays);
            builder.Property(x => x.EveryNumberOfWeeks);
            builder.Property(x => x.EveryNumberOfMonths);
            // The list of days is serialized into one jsonb value rather than stored in a child
            // table.
            builder.Property(x => x.DaysOfWeek).HasColumnType("jsonb");
            builder.Property(x => x.DayOfMonth);

            //Navigation properties
            builder.HasOne(x => x.Workflow)
                .WithMany()
                .HasForeignKey(x => x.WorkflowId);
            // The projection holds the ScanScheduleId foreign key, so each projection row points
            // back to at most one schedule.
            builder.HasMany(x => x.Scans)
                .WithOne(x => x.ScanSchedule)
                .HasForeignKey(x => x.ScanScheduleId);
        }
    }
}
