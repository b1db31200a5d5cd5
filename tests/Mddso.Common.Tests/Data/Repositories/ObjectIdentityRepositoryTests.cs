/*
 * Checks two repository behaviours against the database built by DataServices. The first test
 * stores a used identity and an orphaned one, links only the used one to a file, then finds it by
 * hash, renames its hash and removes orphans. The second test writes a scan schedule row with raw
 * SQL and expects renaming its workflow to rewrite the schedule name. The tenant set before
 * resolving services decides which rows the repositories see.
 */
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Repositories.Mdss;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.Data.Repositories;

public class ObjectIdentityRepositoryTests
{
    [Fact]
    public async Task Identities_are_found_by_hash_updated_and_removed_once_no_file_refers_to_them()
    {
        // The tenant is set before the services are resolved, so the identities and the file below
        // belong to this tenant.
        TenantProvider.SetCurrentTenant("identity-tenant");
        var services = await DataServices.CreateAsync();
        var identities = services.GetRequiredService<IObjectIdentityRepository>();
        var used = new ObjectIdentity { Id = Guid.NewGuid().ToString(), ObjectIdentityHash = "h-" + Guid.NewGuid() };
        var orphan = new ObjectIdentity { Id = Guid.NewGuid().ToString(), ObjectIdentityHash = "h-" + Guid.NewGuid() };
        Assert.True(await identities.Add(used));
        Assert.True(await identities.Add(orphan));
        var file = FileRepositoryTests.NewFile(Guid.NewGuid().ToString(), "x.bin", DateTime.UtcNow);
        // Only the used identity gets a file pointing at it; the orphan has none, so the orphan
        // cleanup should remove just that one.
        file.ObjectIdentityId = used.Id;
        await services.GetRequiredService<IFileRepository>().AddFile(file);

        Assert.Equal(used.Id, (await identities.GetByObjectIdentityHash(used.ObjectIdentityHash))!.Id);
        // The rename goes through a property setter call, and the lookup after it passes the
        // identity's ProcessingType along with the new hash.
        Assert.True(await identities.Update(used.Id, s => s.SetProperty(o => o.ObjectIdentityHash, "renamed-" + used.Id)));
        Assert.NotNull(await identities.GetByObjectIdentityHash("renamed-" + used.Id, used.ProcessingType));

        // Only a lower bound is checked, because the cleanup may remove other orphaned rows
        // besides the one made here.
        Assert.True(await identities.DeleteOrphanedObjectIdentities() >= 1);
        Assert.Null(await identities.GetById(orphan.Id));
        Assert.NotNull(await identities.GetById(used.Id));
    }

    [Fact]
    public async Task A_workflow_rename_rewrites_the_names_of_its_schedules()
    {
        var services = await DataServices.CreateAsync();
        var workflowId = Guid.NewGuid().ToString();
        var scheduleId = Guid.NewGuid().ToString();
        // The row is inserted through a context built with a null tenant. The read further down
        // uses a different tenant and still expects to find the row.
        await using (var context = TestDatabase.CreateContext(new FixedTenant(null)))
        {
            // The AdditionalProperties JSON holds the workflow id and a repository name, and the
            // rename appears to read both from it.
            await context.Database.ExecuteSqlAsync($"""
                INSERT INTO scheduled_scans ("Id", "WorkflowId", "StorageId", "UserId", "Name", "Priority", "CreatedAt", "LastUpdated",
                    "NextScanTime", "RecurrenceType", "AdditionalProperties")
                VALUES ({scheduleId}, {workflowId}, 's', 'u', 'old', 0, now(), now(), now(), 0,
                    jsonb_build_object('WorkflowId', {workflowId}::text, 'RepositoryName', 'repo'))
                """);
        }

        // The call is expected to return true when at least one schedule of the workflow was
        // renamed.
        Assert.True(await services.GetRequiredService<IScanScheduleRepository>().UpdateWorkflowScheduleNames(workflowId, "nightly"));

        await using var read = TestDatabase.CreateContext(new FixedTenant("any-tenant"));
        // The new name joins the workflow name "nightly" with an arrow and the "repo" name taken
        // from the JSON; the old name "old" does not survive.
        Assert.Equal("nightly →repo", (await read.ScanSchedules.SingleAsync(s => s.Id == scheduleId)).Name);
    }
}
