// Stand-in for the maker's database.common package: the EF contexts over the scan engine's tables, scoped to the caller's tenant.
using System.Reflection;
using jalridex.mdcs.common;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdss.database.common;

/// <summary>
/// Filters every entity given to ApplyTenantFilter by the provider's tenant, and on save stamps the tenant
/// on written rows that have none and the audit times on IAuditable rows.
/// </summary>
public abstract class TenantScopedSqlDbContext : DbContext
{
    private const string TenantIdProperty = "TenantId";
    private readonly ITenantProvider _tenantProvider;

    protected TenantScopedSqlDbContext(DbContextOptions options, ITenantProvider tenantProvider) : base(options)
    {
        _tenantProvider = tenantProvider;
    }

    /// <summary>Read by the query filters on each query, so one model serves every tenant.</summary>
    protected string? CurrentTenantId => _tenantProvider.TenantId;

    /// <summary>Types without a TenantId property are shared by all tenants and get no filter.</summary>
    protected void ApplyTenantFilter<T>(ModelBuilder modelBuilder) where T : class
    {
        if (typeof(T).GetProperty(TenantIdProperty, BindingFlags.Public | BindingFlags.Instance) is null)
        {
            return;
        }

        modelBuilder.Entity<T>().HasQueryFilter(e => EF.Property<string?>(e, TenantIdProperty) == CurrentTenantId);
    }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        Stamp();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        Stamp();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    private void Stamp()
    {
        var now = DateTime.UtcNow;
        foreach (var entry in ChangeTracker.Entries())
        {
            if (entry.State is not (EntityState.Added or EntityState.Modified))
            {
                continue;
            }

            // A whole-row update of an object built without its tenant keeps the row in the caller's tenant.
            if (entry.Metadata.FindProperty(TenantIdProperty) is not null && entry.Property(TenantIdProperty).CurrentValue is null)
            {
                entry.Property(TenantIdProperty).CurrentValue = _tenantProvider.TenantId;
            }

            if (entry.Entity is IAuditable auditable)
            {
                if (entry.State == EntityState.Added)
                {
                    auditable.CreatedAt ??= now;
                }
                else if (auditable.CreatedAt is null)
                {
                    // Not known to the caller, so the stored creation time stays.
                    entry.Property(nameof(IAuditable.CreatedAt)).IsModified = false;
                }

                auditable.LastUpdated = now;
            }
        }
    }
}

public class FilesDbContext : TenantScopedSqlDbContext
{
    public FilesDbContext(DbContextOptions<FilesDbContext> options, ITenantProvider tenantProvider) : base(options, tenantProvider)
    {
    }

    public DbSet<File> Files { get; set; } = null!;
    public DbSet<CoreScanResult> ScanResults { get; set; } = null!;
    public DbSet<ArchiveScanResult> ArchiveScanResults { get; set; } = null!;
    public DbSet<ObjectIdentity> ObjectIdentity { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.ApplyScanEngineConfigurations(ScanEngineEntities.Files);
        ApplyTenantFilter<File>(modelBuilder);
        ApplyTenantFilter<CoreScanResult>(modelBuilder);
        ApplyTenantFilter<ArchiveScanResult>(modelBuilder);
        ApplyTenantFilter<ObjectIdentity>(modelBuilder);
        ApplyTenantFilter<ObjectRemediationAction>(modelBuilder);
    }
}

public class CommonDbContext : TenantScopedSqlDbContext
{
    public CommonDbContext(DbContextOptions<CommonDbContext> options, ITenantProvider tenantProvider) : base(options, tenantProvider)
    {
    }

    public DbSet<Settings> Settings { get; set; } = null!;
    public DbSet<MdssEvent> Events { get; set; } = null!;
    public DbSet<OcmInformation> OcmInformation { get; set; } = null!;
    public DbSet<Onboarding> Onboarding { get; set; } = null!;
    public DbSet<RetentionConfig> RetentionsConfig { get; set; } = null!;
    public DbSet<SsoConfig> SsoConfig { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.ApplyScanEngineConfigurations(ScanEngineEntities.Common);
        ApplyTenantFilter<Settings>(modelBuilder);
        ApplyTenantFilter<MdssEvent>(modelBuilder);
        ApplyTenantFilter<OcmInformation>(modelBuilder);
        ApplyTenantFilter<Onboarding>(modelBuilder);
        ApplyTenantFilter<RetentionConfig>(modelBuilder);
        ApplyTenantFilter<SsoConfig>(modelBuilder);
    }
}

/// <summary>Sees every tenant's rows and stamps nothing.</summary>
public class CrossTenantCommonDbContext : DbContext
{
    public CrossTenantCommonDbContext(DbContextOptions<CrossTenantCommonDbContext> options) : base(options)
    {
    }

    public DbSet<Tenant> Tenants { get; set; } = null!;
    public DbSet<Settings> Settings { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.ApplyScanEngineConfigurations(typeof(Tenant), typeof(Settings));
    }
}
