/*
 * Defines a project and two link entities, one tying projects to workflows and one tying projects
 * to storages, together with their Entity Framework Core mappings. Each link row is keyed by the
 * project id plus the other id, so a given pair can be linked only once. Deleting a project
 * cascades to both kinds of link rows, and deleting a workflow cascades to its project links.
 * Storages are referenced only by id, with no navigation or foreign key to a storage table.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace Mddso.Common.Data.Entities
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
    public sealed class Project : IAuditable
    {
        public required string Id { get; set; }
        public required string Name { get; set; }

        public DateTime? CreatedAt { get; set; }
        public DateTime? LastUpdated { get; set; }
        public string? TenantId { get; init; }

        // Navigation properties
        public ICollection<ProjectWorkflow> ProjectWorkflows { get; set; } = [];
        /// <summary>
        /// Navigation collections start empty, so links can be added to a new project without a
        /// null check. EF Core fills them only when they are loaded or included.
        /// </summary>
        public ICollection<ProjectStorage> ProjectStorages { get; set; } = [];
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
    public sealed class ProjectWorkflow : IAuditable
    {
        public required string ProjectId { get; init; }
        public required string WorkflowId { get; init; }
        /// <summary>
        /// The null! initializer only silences nullable warnings. The value stays null until EF
        /// Core loads the related entity.
        /// </summary>
        public Project Project { get; init; } = null!;
        public Workflow Workflow { get; init; } = null!;
        public DateTime? CreatedAt { get; set; }
        public DateTime? LastUpdated { get; set; }
        public string? TenantId { get; init; }
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
    public sealed class ProjectStorage : IAuditable
    {
        public required string ProjectId { get; init; }
        public required string StorageId { get; init; }
        public Project Project { get; init; } = null!;
        public DateTime? CreatedAt { get; set; }
        public DateTime? LastUpdated { get; set; }
        public string? TenantId { get; init; }
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
    internal sealed class ProjectEntityTypeConfiguration : IEntityTypeConfiguration<Project>
    {
        public void Configure(EntityTypeBuilder<Project> builder)
        {
            builder.ToTable("projects");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Name).IsRequired();
            // These are nullable in the class but required as columns, so saving while either is
            // still null is rejected by the NOT NULL constraint.
            builder.Property(p => p.CreatedAt).IsRequired();
            builder.Property(p => p.LastUpdated).IsRequired();
            builder.Property(p => p.TenantId);

            // Names are unique per tenant. PostgreSQL treats nulls as distinct in a unique index,
            // so rows whose TenantId is null are not checked against each other here.
            builder.HasIndex(p => new { p.TenantId, p.Name }).IsUnique();

            builder.HasMany(p => p.ProjectWorkflows)
                .WithOne(pw => pw.Project)
                .HasForeignKey(pw => pw.ProjectId)
                .OnDelete(DeleteBehavior.Cascade);

            builder.HasMany(p => p.ProjectStorages)
                .WithOne(ps => ps.Project)
                .HasForeignKey(ps => ps.ProjectId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
    internal sealed class ProjectWorkflowEntityTypeConfiguration : IEntityTypeConfiguration<ProjectWorkflow>
    {
        public void Configure(EntityTypeBuilder<ProjectWorkflow> builder)
        {
            builder.ToTable("project_workflows");
            builder.HasKey(x => new { x.ProjectId, x.WorkflowId });

            builder.Property(x => x.CreatedAt).IsRequired();
            builder.Property(x => x.LastUpdated).IsRequired();
            builder.Property(x => x.TenantId);

            builder.HasOne(x => x.Project)
                .WithMany(p => p.ProjectWorkflows)
                .HasForeignKey(x => x.ProjectId)
                .OnDelete(DeleteBehavior.Cascade);

            // Workflow has no collection of its links, hence WithMany() with no argument. Removing
            // a workflow deletes every link row that points to it.
            builder.HasOne(x => x.Workflow)
                .WithMany()
                .HasForeignKey(x => x.WorkflowId)
                .OnDelete(DeleteBehavior.Cascade);

            // The composite key leads with ProjectId, so lookups by WorkflowId alone need this
            // separate index.
            builder.HasIndex(x => x.WorkflowId);
        }
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
    internal sealed class ProjectStorageEntityTypeConfiguration : IEntityTypeConfiguration<ProjectStorage>
    {
        public void Configure(EntityTypeBuilder<ProjectStorage> builder)
        {
            builder.ToTable("project_storages");
            builder.HasKey(x => new { x.ProjectId, x.StorageId });

            builder.Property(x => x.StorageId).IsRequired();
            builder.Property(x => x.CreatedAt).IsRequired();
            builder.Property(x => x.LastUpdated).IsRequired();
            builder.Property(x => x.TenantId);

            builder.HasOne(x => x.Project)
                .WithMany(p => p.ProjectStorages)
                .HasForeignKey(x => x.ProjectId)
                .OnDelete(DeleteBehavior.Cascade);

            // For the same reason, this index serves queries by StorageId alone. StorageId is not
            // configured as a foreign key.
            builder.HasIndex(x => x.StorageId);
        }
    }
}
