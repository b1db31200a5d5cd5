/*
 * Tests the project repository and the workflow repository within a fresh tenant. Projects link
 * workflows created here and bare storage ids, and the tests check attach, detach, both update
 * forms and delete. The workflow tests show that the default workflow id is answered without a
 * database row. They also check that an entity update keeps the stored remediations, and that
 * setting the Deleted flag hides a workflow from updates, from the Jira lookup and from the
 * default listing.
 */
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;

namespace Mddso.Common.Tests.Data.Repositories;

public class ProjectWorkflowRepositoryTests
{
    /// <summary>
    /// Every workflow gets a new id, a strict blocked-file definition, the default file
    /// remediations and whatever remediations the caller passes in.
    /// </summary>
    private static Workflow NewWorkflow(string name, params Remediation[] remediations) => new()
    {
        Id = RepositoryHost.NewId(), Name = name, Description = "d", UserId = "u", ScanConfigurationId = "cfg",
        BlockedFileDefinition = BlockedFileDefinition.Strict, FileRemediations = FileRemediations.Default, Remediations = remediations
    };

    [Fact]
    public async Task A_project_links_workflows_and_storages_and_is_renamed_and_deleted()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var projects = host.Get<IProjectRepository>();
        var workflows = host.Get<IWorkflowRepository>();
        var (w1, w2) = (NewWorkflow("w1"), NewWorkflow("w2"));
        await workflows.Create(w1);
        await workflows.Create(w2);
        var id = RepositoryHost.NewId();

        Assert.True(await projects.Create(new Project { Id = id, Name = $"p-{id}" }));
        Assert.True(await projects.AttachWorkflows(id, [w1.Id, w2.Id]));
        // w1 is already attached, so attaching it again adds nothing and returns false.
        Assert.False(await projects.AttachWorkflows(id, [w1.Id]));
        Assert.True(await projects.AttachStorages(id, ["s1", "s2"]));
        Assert.True(await projects.DetachWorkflows(id, [w2.Id]));
        Assert.True(await projects.DetachStorages(id, ["s2"]));
        // The Id on the passed entity is ignored. The row to update is chosen by the id argument.
        Assert.True(await projects.Update(id, new Project { Id = "ignored", Name = $"renamed-{id}" }));

        var stored = await projects.GetById(id);
        Assert.Equal($"renamed-{id}", stored!.Name);
        Assert.Equal([w1.Id], stored.ProjectWorkflows.Select(w => w.WorkflowId));
        Assert.Equal(["s1"], stored.ProjectStorages.Select(s => s.StorageId));
        Assert.Contains(await projects.GetAll(), p => p.Id == id);
        Assert.True(await projects.Update(id, calls => calls.SetProperty(p => p.Name, "again")));
        Assert.Equal("again", (await projects.GetById(id))!.Name);
        // Updating an id that has no project returns false rather than throwing.
        Assert.False(await projects.Update(RepositoryHost.NewId(), new Project { Id = "x", Name = "x" }));

        Assert.True(await projects.Delete(id));
        Assert.Null(await projects.GetById(id));
    }

    [Fact]
    public async Task The_default_workflow_is_answered_in_code_and_others_come_from_the_database()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var workflows = host.Get<IWorkflowRepository>();
        var stored = NewWorkflow("b-flow");

        // The default workflow is found by id even though it has no database row, as the
        // ExistsInDb check on the next line shows.
        Assert.Equal("Default Workflow", (await workflows.GetById(WorkflowConstants.DefaultWorkflowId))?.Name);
        Assert.False(await workflows.ExistsInDb(WorkflowConstants.DefaultWorkflowId));
        Assert.True(await workflows.Create(stored));
        Assert.True(await workflows.ExistsInDb(stored.Id));
        Assert.Equal("b-flow", (await workflows.GetById(stored.Id))?.Name);
    }

    [Fact]
    public async Task Updating_from_an_entity_keeps_remediations_and_skips_deleted_workflows()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var workflows = host.Get<IWorkflowRepository>();
        var jira = RepositoryHost.NewId();
        var original = NewWorkflow("a-flow", new JiraRemediation { JiraId = jira, IsEnabled = true });
        await workflows.Create(original);
        await workflows.Create(NewWorkflow("c-flow"));

        var changed = NewWorkflow("a-flow-renamed", new TeamsRemediation { TeamsId = "t", IsEnabled = true });
        changed.Description = "new";
        changed.CrossDomainTransfer = true;
        changed.BlockedFileDefinition = BlockedFileDefinition.CreateConfigurable(new ConfigurableBlockedFileSettings { BlockSensitiveData = true });
        changed.FileDiscoveryFilterConfiguration = new FileDiscoveryFilterConfiguration { IsEnabled = true, DaysBeforeRescan = 3 };
        // The update carries a Teams remediation. The assertions below expect the stored Jira
        // remediation to stay and the Teams one to be dropped.
        Assert.True(await workflows.UpdateById(original.Id, changed));

        var stored = (await workflows.GetById(original.Id))!;
        // The configurable blocked-file definition reads back with Mode "Configurable", and the
        // rescan interval of 3 days is kept.
        Assert.Equal(("a-flow-renamed", "new", true, "Configurable", 3),
            (stored.Name, stored.Description, stored.CrossDomainTransfer, stored.BlockedFileDefinition.Mode, stored.FileDiscoveryFilterConfiguration!.DaysBeforeRescan));
        Assert.IsType<JiraRemediation>(Assert.Single(stored.Remediations));
        Assert.True(await workflows.IsJiraIdInUse(jira));
        Assert.False(await workflows.IsTeamsIdInUse("t"));

        // This is a soft delete: only the Deleted flag is set, and the row stays in place.
        Assert.True(await workflows.UpdateById(original.Id, calls => calls.SetProperty(w => w.Deleted, true)));
        // An entity update on a workflow marked deleted returns false.
        Assert.False(await workflows.UpdateById(original.Id, changed));
        // A deleted workflow no longer counts as a user of its Jira id.
        Assert.False(await workflows.IsJiraIdInUse(jira));
        Assert.Equal(["c-flow"], (await workflows.GetAll()).Select(w => w.Name));
        // Counting with includeDeleted finds both rows, a-flow-renamed and c-flow.
        Assert.Equal(2, await workflows.CountAll(includeDeleted: true));
        // The page index is zero-based. Page 1 with a size of 1 returns the second of the two
        // rows, which is c-flow.
        Assert.Equal(["c-flow"], (await workflows.GetAll(new QueryOptions(page: 1, pageSize: 1), includeDeleted: true)).Select(w => w.Name));
        // DeleteById returns the number of rows it removed, which here is the one soft-deleted
        // workflow.
        Assert.Equal(1, await workflows.DeleteById(original.Id));
    }
}
