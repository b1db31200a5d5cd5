/*
 * Maps this application's own tables, and many tables whose migrations are kept out of this model
 * (the code's comments tag them as scan-engine or MDSS tables), onto one Entity Framework Core
 * context. Its base class also receives an ITenantProvider. OnModelCreating runs the base model
 * setup first. It then gives each entity type a mapping, by calling a configuration class,
 * scanning an assembly or passing an inline lambda, and calls ApplyTenantFilter for most of them.
 * A later Entity<T> call for a type that is already configured refines that same entity, so a
 * table name or key written further down replaces an earlier one. Tables marked excluded from
 * migrations stay mapped for queries, but migrations built from this model leave them alone.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Models;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using ScanSchedule = Mddso.Common.Data.Entities.ScanSchedule;
using File = jalridex.mdss.database.common.File;
using ArchiveScanResult = jalridex.mdss.database.common.ArchiveScanResult;

namespace Mddso.Common.Data.Contexts;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext")]
public sealed class DbContext : TenantScopedSqlDbContext
{
    /// <summary>
    /// The options are typed on this exact class, so a container can hand this context its own
    /// provider and connection settings; the tenant provider is passed on to the base class
    /// unchanged.
    /// </summary>
    public DbContext(DbContextOptions<DbContext> options, ITenantProvider tenantProvider)
        : base(options, tenantProvider)
    {
    }

    #region Entities
    /// <summary>
    /// EF Core's base constructor assigns every DbSet property it discovers on the context. The
    /// null! initializer only silences nullable-reference warnings before that happens.
    /// </summary>
    public DbSet<AuthToken> AuthToken { get; set; } = null!;
    public DbSet<GlobalLabelKey> GlobalLabelKeys { get; set; } = null!;
    public DbSet<Jira> Jira { get; set; } = null!;
    public DbSet<Package> Package { get; set; } = null!;
    public DbSet<Workflow> Workflow { get; set; } = null!;
    public DbSet<Smtp> Smtp { get; set; } = null!;
    public DbSet<Project> Project { get; set; } = null!;
    public DbSet<ProjectWorkflow> ProjectWorkflows { get; set; } = null!;
    public DbSet<ProjectStorage> ProjectStorages { get; set; } = null!;
    public DbSet<ScanStatistics> ScanStatistics { get; set; } = null!;
    public DbSet<LowsideConfiguration> LowsideConfigurations { get; set; } = null!;
    public DbSet<HighsideConfiguration> HighsideConfigurations { get; set; } = null!;
    public DbSet<CrossDomainNotification> CrossDomainNotifications { get; set; } = null!;
    public DbSet<CrossDomainLog> CrossDomainLogs { get; set; } = null!;
    /// <summary>
    /// Content-hash →CoreScanResult index for scan-reuse lookups.
    /// </summary>
    public DbSet<ScanReuseCacheEntry> ScanReuseCache { get; set; } = null!;
    #endregion Entities

    #region Views
    /// <summary>
    /// Several types in this group (ScanSchedule, User, ScanPool and ScanInstance) are tied further
    /// down to existing tables that are excluded from migrations.
    /// </summary>
    public DbSet<ScanCompositeProjectionSql> ScanWithProps { get; set; } = null!;
    public DbSet<Teams> Teams { get; set; } = null!;
    public DbSet<ScanScheduleExt> ScanSchedulesExt { get; set; } = null!;
    public DbSet<UserExt> UserExt { get; set; } = null!;
    /// <summary>
    /// File is the aliased type with a composite key (Id, ScanCompletedTime), so Files.Find needs
    /// both values in that order.
    /// </summary>
    public DbSet<File> Files { get; set; } = null!;
    public DbSet<ScanInstance> ScanInstances { get; set; } = null!;
    public DbSet<ScanPool> ScanPools { get; set; } = null!;
    public DbSet<ScanSchedule> ScanSchedules { get; set; } = null!;
    public DbSet<User> User { get; set; } = null!;
    #endregion

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base setup runs first, so any configuration below that touches the same entity or
        // property overrides what the base class set.
        base.OnModelCreating(modelBuilder);

        // The configuration class is called directly on the entity builder rather than registered,
        // so it runs at exactly this point in the sequence.
        new ScanExtensionEntityTypeConfiguration().Configure(modelBuilder.Entity<ScanCompositeProjectionSql>());
        ApplyTenantFilter<ScanCompositeProjectionSql>(modelBuilder);

        // Auth
        new AuthTokenEntityTypeConfiguration().Configure(modelBuilder.Entity<AuthToken>());
        ApplyTenantFilter<AuthToken>(modelBuilder);
        
        new GlobalLabelKeyEntityTypeConfiguration().Configure(modelBuilder.Entity<GlobalLabelKey>());
        ApplyTenantFilter<GlobalLabelKey>(modelBuilder);
        new JiraEntityTypeConfiguration().Configure(modelBuilder.Entity<Jira>());
        ApplyTenantFilter<Jira>(modelBuilder);
        new PackageEntityTypeConfiguration().Configure(modelBuilder.Entity<Package>());
        ApplyTenantFilter<Package>(modelBuilder);
        new WorkflowEntityTypeConfiguration().Configure(modelBuilder.Entity<Workflow>());
        ApplyTenantFilter<Workflow>(modelBuilder);
        // WorkflowStatistics has no DbSet property, so code queries it through
        // Set<WorkflowStatistics>(). Its key and the table workflow_statistics are set again
        // further down.
        new WorkflowStatisticsSqlEntityTypeConfiguration().Configure(modelBuilder.Entity<WorkflowStatistics>());
        ApplyTenantFilter<WorkflowStatistics>(modelBuilder);

        // Configure entities from jalridex.mdss.database.common (MDDSO scan engine)
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(DbContext).Assembly);
        // ApplyConfigurationsFromAssembly on the line above applies each
        // IEntityTypeConfiguration<T> found in this context's assembly. CoreScanResult gets its
        // tenant filter here, and its table and key are set in the MDSS block below, which wins
        // because it comes later.
        ApplyTenantFilter<CoreScanResult>(modelBuilder);

        // This scan covers the assembly that defines the aliased File type, so configuration
        // classes shipped with that library take effect. The explicit File mapping further down
        // still overrides them.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(File).Assembly);
        ApplyTenantFilter<File>(modelBuilder);


        // Resource
        new SmtpEntityTypeConfiguration().Configure(modelBuilder.Entity<Smtp>());
        ApplyTenantFilter<Smtp>(modelBuilder);
        new TeamsEntityTypeConfiguration().Configure(modelBuilder.Entity<Teams>());
        ApplyTenantFilter<Teams>(modelBuilder);

        // For string properties, IsRequired makes the column NOT NULL, so saving a row with a null
        // StorageName fails in the database at SaveChanges.
        modelBuilder.Entity<LowsideConfiguration>(entity =>
        {
            entity.ToTable("lowside_configurations");
            entity.HasKey(x => x.Id);
            entity.Property(x => x.StorageId)
                .IsRequired();
            entity.Property(x => x.StorageName)
                .IsRequired();
            entity.Property(x => x.ProtocolType)
                .IsRequired();
            entity.Property(x => x.Valid)
                .IsRequired();
            // TenantId is mapped without IsRequired, so its nullability follows its CLR type. The
            // unique index below covers StorageId alone, so two tenants cannot both hold a row
            // with the same StorageId.
            entity.Property(x => x.TenantId);
            // Unique index to prevent duplicate StorageId
            entity.HasIndex(x => x.StorageId).IsUnique();
        });
        ApplyTenantFilter<LowsideConfiguration>(modelBuilder);
        
        // This has the same shape as the lowside mapping plus the lowside name and protocol. Its
        // StorageId uniqueness is checked only within highside_configurations, independently of
        // lowside_configurations.
        modelBuilder.Entity<HighsideConfiguration>(entity =>
        {
            entity.ToTable("highside_configurations");
            entity.HasKey(x => x.Id);
            entity.Property(x => x.StorageId)
                .IsRequired();
            entity.Property(x => x.StorageName)
                .IsRequired();
            entity.Property(x => x.LowsideStorageName)
                .IsRequired();
            entity.Property(x => x.LowsideProtocolType)
                .IsRequired();
            entity.Property(x => x.Valid)
                .IsRequired();
            entity.Property(x => x.TenantId);
            // Unique index to prevent duplicate StorageId
            entity.HasIndex(x => x.StorageId).IsUnique();
        });
        ApplyTenantFilter<HighsideConfiguration>(modelBuilder);

        // No index is declared, so several notifications with the same storage and change type can
        // coexist.
        modelBuilder.Entity<CrossDomainNotification>(entity =>
        {
            entity.ToTable("cross_domain_notifications");
            entity.HasKey(x => x.Id);

            entity.Property(x => x.StorageName).IsRequired();
            entity.Property(x => x.ProtocolType).IsRequired();
            entity.Property(x => x.ChangeType).IsRequired();
            entity.Property(x => x.ReceivedAt).IsRequired();
            entity.Property(x => x.Acknowledged).IsRequired();
            entity.Property(x => x.TenantId);
        });
        ApplyTenantFilter<CrossDomainNotification>(modelBuilder);

        // There is no unique constraint on TransmissionId, so one transmission can log many rows,
        // for example one per step.
        modelBuilder.Entity<CrossDomainLog>(entity =>
        {
            entity.ToTable("cross_domain_logs");
            entity.HasKey(x => x.Id);

            entity.Property(x => x.Step).IsRequired();
            entity.Property(x => x.Status).IsRequired();
            entity.Property(x => x.Timestamp).IsRequired();
            entity.Property(x => x.TransmissionId).IsRequired();
            entity.Property(x => x.StorageId).IsRequired();
            entity.Property(x => x.StorageName).IsRequired();
            // The repository names, Reference and ExceptionMessage are left optional, so a log row
            // can be saved with them unset if their CLR types allow null.
            entity.Property(x => x.LowsideRepositoryName);
            entity.Property(x => x.HighsideRepositoryName);
            entity.Property(x => x.Reference);
            entity.Property(x => x.ExceptionMessage);
            entity.Property(x => x.TenantId);
        });
        ApplyTenantFilter<CrossDomainLog>(modelBuilder);

        #region Extended Entities
        // Each extended type is mapped by its configuration class before its tenant filter.
        // ScanInstance, ScanPool, ScanSchedule and User get table and key settings again further
        // down.
        new ScheduledScanExtEntityTypeConfiguration().Configure(modelBuilder.Entity<ScanScheduleExt>());
        ApplyTenantFilter<ScanScheduleExt>(modelBuilder);

        new UserExtEntityTypeConfiguration().Configure(modelBuilder.Entity<UserExt>());
        ApplyTenantFilter<UserExt>(modelBuilder);

        new ScanInstanceEntityTypeConfiguration().Configure(modelBuilder.Entity<ScanInstance>());
        ApplyTenantFilter<ScanInstance>(modelBuilder);

        new ScanPoolEntityTypeConfiguration().Configure(modelBuilder.Entity<ScanPool>());
        ApplyTenantFilter<ScanPool>(modelBuilder);

        new ScanScheduleEntityTypeConfiguration().Configure(modelBuilder.Entity<ScanSchedule>());
        ApplyTenantFilter<ScanSchedule>(modelBuilder);

        new UserEntityTypeConfiguration().Configure(modelBuilder.Entity<User>());
        ApplyTenantFilter<User>(modelBuilder);

        new ScanStatisticsConfiguration().Configure(modelBuilder.Entity<ScanStatistics>());
        ApplyTenantFilter<ScanStatistics>(modelBuilder);
        #endregion

        //Scan engine database
        modelBuilder.Entity<ObjectIdentity>(entity =>
        {
            // Two separate one-to-many links join ObjectIdentity to ObjectIdentityAction.
            // ObjectIdentityId identifies an action's own identity, and LinkedObjectIdentityId
            // identifies the identity it links to.
            entity.HasMany(e => e.ObjectIdentityActions)
                .WithOne(e => e.ObjectIdentity)
                .HasForeignKey(e => e.ObjectIdentityId);
            entity.HasMany(e => e.LinkedObjectIdentityActions)
                .WithOne(e => e.LinkedObjectIdentity)
                .HasForeignKey(e => e.LinkedObjectIdentityId);
        });

        //Scan engine database
        modelBuilder.Entity<ScanSchedule>(entity =>
        {
            entity.HasKey(e => e.Id);
            // This ToTable replaces any table name that ScanScheduleEntityTypeConfiguration set
            // above, because this call runs later.
            entity.ToTable("scheduled_scans");
            // Migrations built from this model will not create, alter or drop scheduled_scans. The
            // table must already exist with columns matching the mapping.
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        //Scan engine database
        modelBuilder.Entity<User>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("users");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        //Scan engine database
        modelBuilder.Entity<AuthToken>(entity =>
        {
            entity.HasKey(e => e.Id);
            // AuthToken is read from and written to the existing tokens table, while its other
            // settings come from AuthTokenEntityTypeConfiguration above.
            entity.ToTable("tokens");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<WorkflowStatistics>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("workflow_statistics");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<OcmInformation>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("ocm_information");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<ReEncryptionSaga>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("re_encryption_sagas");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<Onboarding>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("onboardings");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<ObjectIdentity>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("object_identity");
            // Ignored navigations get no relationship in the model, so related rows cannot be
            // loaded with Include and must be fetched by a separate query on their key.
            entity.Ignore(e => e.ObjectIdentityActions);
            entity.Ignore(e => e.LinkedObjectIdentityActions);
            entity.Ignore(e => e.Files);
            entity.Ignore(e => e.ScanResults);
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<ObjectIdentityAction>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.Ignore(e => e.ObjectIdentity);
            // These members are ignored by name, so EF maps no property or navigation called
            // ObjectIdentityActions or LinkedObjectIdentityActions on ObjectIdentityAction.
            entity.Ignore("ObjectIdentityActions");
            entity.Ignore("LinkedObjectIdentityActions");
            entity.Ignore(e => e.LinkedObjectIdentity);
            entity.ToTable("object_identity_actions");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });


        // Scan engine database
        modelBuilder.Entity<DailyScanStats>(entity =>
        {
            entity.HasKey(e => e.ScanId);
            entity.ToTable("daily_scan_caches");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<DailyScanStats>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("daily_scan_stats");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<MdssEvent>(entity =>
        {
            // MdssEvent has no DbSet property; Set<MdssEvent>() reaches the events table.
            entity.HasKey(e => e.Id);
            entity.ToTable("events");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<RetentionConfig>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("retention_configs");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<ScanPool>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("scan_pools");
            // ScanPool ignores ScanInstances and ScanInstance ignores ScanPool, so the model holds
            // no relationship between scan_pools and scan_instances from either side.
            entity.Ignore(e => e.ScanInstances);
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<SsoConfig>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("sso_configs");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Scan engine database
        modelBuilder.Entity<Tenant>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.ToTable("tenants_config");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });
        #region MDSS

        // MDSS database
        modelBuilder.Entity<ScanInstance>(entity =>
        {
            entity.HasKey(s => s.Id);
            entity.ToTable("scan_instances");
            entity.Ignore(s => s.ScanPool);
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });
        
        // ScanWorkflowSnapshot has no DbSet property and no tenant filter call here. Queries reach
        // it through Set<ScanWorkflowSnapshot>().
        modelBuilder.Entity<ScanWorkflowSnapshot>(entity =>
        {
            entity.HasKey(s => s.Id);
            entity.ToTable("scan_workflow_snapshots");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // MDSS database
        modelBuilder.Entity<CoreScanResult>(entity =>
        {
            entity.HasKey(s => s.Id);
            entity.ToTable("scan_results");
            // Every navigation of CoreScanResult is ignored, so scan_results rows load as flat
            // records. Archive results and files are looked up separately by key.
            entity.Ignore(s => s.ObjectIdentity);
            entity.Ignore(s => s.ArchiveScanResults);
            entity.Ignore(s => s.Files);
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // MDSS database
        modelBuilder.Entity<ArchiveScanResult>(entity =>
        {
            entity.HasKey(s => s.Id);
            entity.ToTable("archive_scan_results");
            // The back-navigation to CoreScanResult is ignored, so an archive result cannot be
            // loaded together with its parent.
            entity.Ignore(scan => scan.CoreScanResult);
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // MDSS database
        modelBuilder.Entity<File>(entity =>
        {
            // With a composite key, one Id scanned at two completion times gives two distinct
            // rows, for example (42, t1) and (42, t2), and both can be tracked in the same
            // context.
            entity.HasKey(f => new { f.Id, f.ScanCompletedTime });
            entity.ToTable("files");
            entity.Ignore(f => f.ScanResult);
            entity.Ignore(f => f.ObjectRemediationActions);
            entity.Ignore(f => f.ObjectIdentity);
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // MDSS database
        modelBuilder.Entity<FileVersion>(entity =>
        {
            entity.HasKey(f => new { f.Id, f.ScanCompletedTime });
            entity.ToTable("file_versions");
            entity.Ignore(f => f.File);
            entity.Ignore(f => f.ObjectIdentity);
            // ObjectIdentityId and ObjectIdentityHash are scalar members ignored here, so they are
            // never read from or written to file_versions. Values set in code are dropped on save
            // and are unset after a load.
            entity.Ignore(f => f.ObjectIdentityId);
            entity.Ignore(f => f.ObjectIdentityHash);
            entity.Ignore(f => f.ScanResult);
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // MDSS database
        modelBuilder.Entity<ObjectRemediationAction>(entity =>
        {
            entity.HasKey(o => o.Id);
            entity.ToTable("object_remediation_actions");
            entity.Ignore(o => o.File);
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // Settings follows the same pattern as the surrounding tables: the key is Id, and the
        // existing settings table is used without migrations.
        modelBuilder.Entity<Settings>(entity =>
        {
            entity.HasKey(s => s.Id);
            entity.ToTable("settings");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });

        // MDSS database
        modelBuilder.Entity<Certificate>(entity =>
        {
            entity.HasKey(cert => cert.Id);
            entity.ToTable("certificates");
            entity.Metadata.SetIsTableExcludedFromMigrations(true);
        });
        #endregion

        // Scan-reuse verdict cache: key is the content hash of the file within its tenant,
        // value is the CoreScanResult Id whose row holds the cached verdict.
        modelBuilder.Entity<ScanReuseCacheEntry>(entity =>
        {
            // Unlike the tables above, this one is not excluded from migrations, so migrations
            // built from this model create and change mddso_scan_reuse_cache.
            entity.ToTable("mddso_scan_reuse_cache");
            // The content hash is unique per tenant, so each tenant has at most one entry per hash.
            // Adding a second entry for the same hash in the same tenant conflicts with the index
            // rather than creating a new row, so refreshing a verdict means updating the existing row.
            entity.HasKey(x => x.Id);
            // AreNullsDistinct(false) makes null TenantId values count as equal inside the index.
            // Two rows with TenantId null and the same ContentHash therefore conflict, whereas
            // default SQL semantics would accept both.
            entity.HasIndex(x => new { x.TenantId, x.ContentHash }).IsUnique().AreNullsDistinct(false);
            entity.Property(x => x.ContentHash).IsRequired();
            // CoreScanResultId is required, so every cache entry must point at a scan result Id
            // when it is saved.
            entity.Property(x => x.CoreScanResultId).IsRequired();
            entity.Property(x => x.CreatedAt).IsRequired();
        });
        // Like the other tenant-scoped tables, the cache gets its tenant filter after its mapping
        // is complete.
        ApplyTenantFilter<ScanReuseCacheEntry>(modelBuilder);
    }
}
