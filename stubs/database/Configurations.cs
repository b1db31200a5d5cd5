// Stand-in for the maker's database.common package: the table mappings of the scan engine's rows (never part of a project's migrations).
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.database.common;

internal static class ScanEngineEntities
{
    public static readonly Type[] Files =
    [
        typeof(File), typeof(FileVersion), typeof(CoreScanResult), typeof(ArchiveScanResult), typeof(ObjectIdentity),
        typeof(ObjectIdentityAction), typeof(ObjectRemediationAction)
    ];

    public static readonly Type[] Common =
    [
        typeof(Settings), typeof(MdssEvent), typeof(OcmInformation), typeof(Onboarding), typeof(RetentionConfig), typeof(SsoConfig)
    ];

    /// <summary>Applies this package's mappings of the given entities only.</summary>
    public static void ApplyScanEngineConfigurations(this ModelBuilder modelBuilder, params Type[] entities) =>
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(File).Assembly, type => type.Namespace == typeof(File).Namespace
            && type.GetInterfaces().Any(i => i.IsGenericType && entities.Contains(i.GetGenericArguments()[0])));

    public static EntityTypeBuilder<T> ScanEngineTable<T>(this EntityTypeBuilder<T> builder, string table) where T : class
    {
        builder.ToTable(table);
        builder.Metadata.SetIsTableExcludedFromMigrations(true);
        return builder;
    }
}

internal sealed class FileConfiguration : IEntityTypeConfiguration<File>
{
    public void Configure(EntityTypeBuilder<File> builder)
    {
        builder.ScanEngineTable("files").HasKey(f => new { f.Id, f.ScanCompletedTime });
        builder.HasOne(f => f.ScanResult).WithMany(r => r.Files).HasForeignKey(f => f.ScanResultId);
        builder.HasOne(f => f.ObjectIdentity).WithMany(o => o.Files).HasForeignKey(f => f.ObjectIdentityId);
        builder.HasMany(f => f.ObjectRemediationActions).WithOne(a => a.File).HasForeignKey(a => new { a.FileId, a.FileScanCompletedTime });
        builder.HasMany(f => f.Versions).WithOne(v => v.File).HasForeignKey("FileId", "FileScanCompletedTime");
        builder.Property(f => f.ObjectTriggeredActions).HasColumnType("jsonb");
    }
}

internal sealed class FileVersionConfiguration : IEntityTypeConfiguration<FileVersion>
{
    public void Configure(EntityTypeBuilder<FileVersion> builder)
    {
        builder.ScanEngineTable("file_versions").HasKey(v => new { v.Id, v.ScanCompletedTime });
        builder.HasOne(v => v.ScanResult).WithMany().HasForeignKey(v => v.ScanResultId);
        builder.HasOne(v => v.ObjectIdentity).WithMany().HasForeignKey(v => v.ObjectIdentityId);
    }
}

internal sealed class CoreScanResultConfiguration : IEntityTypeConfiguration<CoreScanResult>
{
    public void Configure(EntityTypeBuilder<CoreScanResult> builder)
    {
        builder.ScanEngineTable("scan_results").HasKey(r => r.Id);
        builder.HasOne(r => r.ObjectIdentity).WithMany(o => o.ScanResults).HasForeignKey(r => r.ObjectIdentityId);
        builder.HasMany(r => r.ArchiveScanResults).WithOne().HasForeignKey(a => a.ScanResultId);
        builder.OwnsOne(r => r.CoreEnginesInformation, information =>
        {
            information.ToJson();
            information.OwnsMany(i => i.Engines);
        });
    }
}

internal sealed class ArchiveScanResultConfiguration : IEntityTypeConfiguration<ArchiveScanResult>
{
    public void Configure(EntityTypeBuilder<ArchiveScanResult> builder) => builder.ScanEngineTable("archive_scan_results").HasKey(r => r.Id);
}

internal sealed class ObjectIdentityConfiguration : IEntityTypeConfiguration<ObjectIdentity>
{
    public void Configure(EntityTypeBuilder<ObjectIdentity> builder)
    {
        builder.ScanEngineTable("object_identity").HasKey(o => o.Id);
        builder.HasMany(o => o.ObjectIdentityActions).WithOne(a => a.ObjectIdentity).HasForeignKey(a => a.ObjectIdentityId);
        builder.HasMany(o => o.LinkedObjectIdentityActions).WithOne(a => a.LinkedObjectIdentity).HasForeignKey(a => a.LinkedObjectIdentityId);
    }
}

internal sealed class ObjectIdentityActionConfiguration : IEntityTypeConfiguration<ObjectIdentityAction>
{
    public void Configure(EntityTypeBuilder<ObjectIdentityAction> builder) => builder.ScanEngineTable("object_identity_actions").HasKey(a => a.Id);
}

internal sealed class ObjectRemediationActionConfiguration : IEntityTypeConfiguration<ObjectRemediationAction>
{
    public void Configure(EntityTypeBuilder<ObjectRemediationAction> builder) => builder.ScanEngineTable("object_remediation_actions").HasKey(a => a.Id);
}

internal sealed class SettingsConfiguration : IEntityTypeConfiguration<Settings>
{
    public void Configure(EntityTypeBuilder<Settings> builder) => builder.ScanEngineTable("settings").HasKey(s => s.Id);
}

internal sealed class TenantConfiguration : IEntityTypeConfiguration<Tenant>
{
    public void Configure(EntityTypeBuilder<Tenant> builder) => builder.ScanEngineTable("tenants_config").HasKey(t => t.Id);
}

internal sealed class SsoConfigConfiguration : IEntityTypeConfiguration<SsoConfig>
{
    public void Configure(EntityTypeBuilder<SsoConfig> builder) => builder.ScanEngineTable("sso_configs").HasKey(s => s.Id);
}

internal sealed class RetentionConfigConfiguration : IEntityTypeConfiguration<RetentionConfig>
{
    public void Configure(EntityTypeBuilder<RetentionConfig> builder) => builder.ScanEngineTable("retention_configs").HasKey(r => r.Id);
}

internal sealed class OnboardingConfiguration : IEntityTypeConfiguration<Onboarding>
{
    public void Configure(EntityTypeBuilder<Onboarding> builder) => builder.ScanEngineTable("onboardings").HasKey(o => o.Id);
}

internal sealed class OcmInformationConfiguration : IEntityTypeConfiguration<OcmInformation>
{
    public void Configure(EntityTypeBuilder<OcmInformation> builder) => builder.ScanEngineTable("ocm_information").HasKey(o => o.Id);
}

internal sealed class MdssEventConfiguration : IEntityTypeConfiguration<MdssEvent>
{
    public void Configure(EntityTypeBuilder<MdssEvent> builder) => builder.ScanEngineTable("events").HasKey(e => e.Id);
}
