/*
 * Maps ScanCompositeProjectionSql for Entity Framework Core onto the existing "scans" table, keyed
 * by Id. AdditionalProperties is stored as a single JSON column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Data.Projections;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal sealed class ScanExtensionEntityTypeConfiguration : IEntityTypeConfiguration<ScanCompositeProjectionSql>
{
    public void Configure(EntityTypeBuilder<ScanCompositeProjectionSql> builder)
    {
        builder.HasKey(x => x.Id);

        builder.OwnsOne(e => e.AdditionalProperties, ownedNavigationBuilder =>
        {
            // The owned object is stored as JSON in the column named "AdditionalProperties", not
            // spread over its own columns.
            ownedNavigationBuilder.ToJson("AdditionalProperties");
        });

        // ScanTargetPath only passes through to AdditionalProperties, so it gets no column of its
        // own.
        builder.Ignore(e => e.ScanTargetPath);

        builder.ToTable("scans");
        // Migrations leave this table alone, so changes to this mapping do not create or alter it.
        builder.Metadata.SetIsTableExcludedFromMigrations(true);
    } 
}
