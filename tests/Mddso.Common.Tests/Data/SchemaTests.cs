/*
 * Runs schema and registration checks against the test database. The migration must be applied
 * with no model drift, and every table mapped by the four contexts must be queryable. Rows of one
 * tenant must be hidden from another, and every service the Postgres data registration adds must
 * resolve.
 */
using Mddso.Common.Data.Entities;
using jalridex.mdss.database.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MddsoDbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Tests.Data;

public class SchemaTests
{
    [Fact]
    public async Task Fresh_database_takes_the_migration_and_every_mapped_table_can_be_read()
    {
        var services = await DataServices.CreateAsync();
        await using var context = TestDatabase.CreateContext(new FixedTenant("t1"));

        Assert.Contains("20251024105540_Mdssc_initial", await context.Database.GetAppliedMigrationsAsync());
        Assert.Empty(await context.Database.GetPendingMigrationsAsync());
        Assert.False(context.Database.HasPendingModelChanges());

        // ReadOne is generic, so it is found by reflection and closed over each entity's CLR type
        // at run time.
        var read = typeof(SchemaTests).GetMethod(nameof(ReadOne), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!;
        foreach (var contextType in new[] { typeof(MddsoDbContext), typeof(FilesDbContext), typeof(CommonDbContext), typeof(CrossTenantCommonDbContext) })
        {
            await using var registered = (Microsoft.EntityFrameworkCore.DbContext)services.GetRequiredService(contextType);
            // Owned types and types without a table are skipped, since they cannot be queried as
            // sets of their own.
            foreach (var entityType in registered.Model.GetEntityTypes().Where(e => e.GetTableName() is not null && !e.IsOwned()))
            {
                await (Task)read.MakeGenericMethod(entityType.ClrType).Invoke(null, [registered])!;
            }
        }
    }

    private static Task ReadOne<T>(Microsoft.EntityFrameworkCore.DbContext context) where T : class =>
        context.Set<T>().IgnoreQueryFilters().Take(1).ToListAsync();

    [Fact]
    public async Task A_row_of_one_tenant_is_not_seen_through_another()
    {
        await TestDatabase.EnsureReadyAsync();
        var name = $"colour-{Guid.NewGuid():N}";
        // The writing context is disposed before the reads, so they come from the database and not
        // from its tracked entity.
        await using (var tenantA = TestDatabase.CreateContext(new FixedTenant("tenant-a")))
        {
            tenantA.GlobalLabelKeys.Add(new GlobalLabelKey { Id = Guid.NewGuid().ToString(), Name = name, ValueType = "Text" });
            await tenantA.SaveChangesAsync();
        }

        await using var readA = TestDatabase.CreateContext(new FixedTenant("tenant-a"));
        await using var readB = TestDatabase.CreateContext(new FixedTenant("tenant-b"));

        var stored = await readA.GlobalLabelKeys.SingleAsync(k => k.Name == name);
        Assert.Equal("tenant-a", stored.TenantId);
        Assert.NotNull(stored.CreatedAt);
        Assert.NotNull(stored.LastUpdated);
        Assert.False(await readB.GlobalLabelKeys.AnyAsync(k => k.Name == name));
    }
}

public class RegistrationTests
{
    [Fact]
    public async Task Every_service_the_data_registration_adds_can_be_resolved()
    {
        await TestDatabase.EnsureReadyAsync();
        var registrations = new Microsoft.Extensions.DependencyInjection.ServiceCollection();
        Mddso.Common.Providers.MdssDbConfigurationBuilder.AddPostgresDbServices(registrations);
        var services = await DataServices.CreateAsync();

        // The bare collection only lists what AddPostgresDbServices registers; open generic
        // definitions are skipped since GetService cannot resolve them, and Distinct drops
        // repeated registrations.
        foreach (var type in registrations.Select(d => d.ServiceType).Where(t => !t.IsGenericTypeDefinition).Distinct())
        {
            Assert.NotNull(services.GetService(type));
        }
    }
}
