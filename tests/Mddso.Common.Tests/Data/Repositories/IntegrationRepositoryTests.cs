/*
 * Checks the SMTP, Jira and Teams repositories against the test database, each test on a fresh
 * tenant. SMTP has a single row per tenant that starts disabled and is overwritten in place. Jira
 * connections are stored, found by name, partly updated and deleted, and their names are unique
 * within a tenant but may repeat across tenants. Teams webhooks go through the generic
 * repository's create, update, paged listing, predicate lookup and delete.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Tests.Data.Repositories;

public class IntegrationRepositoryTests
{
    [Fact]
    public async Task The_single_smtp_configuration_starts_disabled_and_is_replaced_in_place()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var smtp = host.Get<ISmtpRepository>();

        // Reading before any write already returns a disabled configuration, and a second read
        // returns the same Id.
        var initial = (await smtp.GetSmtp())!;
        Assert.False(initial.IsEnabled);
        Assert.Equal(initial.Id, (await smtp.GetSmtp())!.Id);

        var replacement = new Smtp
        {
            Id = RepositoryHost.NewId(), Host = "mail.example", Port = 587, SenderAddress = "scan@example", SenderName = "Scanner",
            IsEnabled = true, CreatedAt = initial.CreatedAt, TenantId = initial.TenantId
        };
        // The replacement has a new Id, yet the stored row keeps the original Id and takes the
        // other values. The context then sees one SMTP row.
        Assert.True(await smtp.UpdateSmtp(replacement));

        var stored = (await smtp.GetSmtp())!;
        Assert.Equal((initial.Id, "mail.example", 587, true), (stored.Id, stored.Host, stored.Port, stored.IsEnabled));
        await using var context = host.Context();
        Assert.Single(context.Smtp);
    }

    [Fact]
    public async Task Jira_connections_are_stored_found_by_name_updated_and_deleted()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var jira = host.Get<IJiraRepository>();
        var id = RepositoryHost.NewId();

        await jira.Create(new Jira { Id = id, Name = $"jira-{id}", ApiKey = "k", BaseAddress = "https://jira", ProductAddress = "p", Username = "u" });
        // Update takes a list of SetProperty calls and returns true while the row exists. It
        // returns false once the row is deleted, as the last line checks.
        Assert.True(await jira.Update(id, calls => calls.SetProperty(j => j.ApiKey, "k2")));

        Assert.Equal("k2", (await jira.GetByName($"jira-{id}"))?.ApiKey);
        Assert.Equal(id, Assert.Single(await jira.GetAll()).Id);
        Assert.True(await jira.Delete(id));
        Assert.Null(await jira.GetById(id));
        Assert.False(await jira.Update(id, calls => calls.SetProperty(j => j.ApiKey, "k3")));
    }

    [Fact]
    public async Task A_jira_connection_name_is_unique_within_a_tenant_only()
    {
        var name = $"jira-{RepositoryHost.NewId()}";
        // NewJira always uses the same name. The first Create below runs on one fresh tenant and
        // the next on another.
        Jira NewJira() => new() { Id = RepositoryHost.NewId(), Name = name, ApiKey = "k", BaseAddress = "https://jira", ProductAddress = "p", Username = "u" };
        await (await RepositoryHost.ForNewTenantAsync()).Get<IJiraRepository>().Create(NewJira());

        var jira = (await RepositoryHost.ForNewTenantAsync()).Get<IJiraRepository>();
        await jira.Create(NewJira());
        Assert.Equal(name, Assert.Single(await jira.GetAll()).Name);
        // A second connection with the same name in the same tenant is rejected by the database
        // with DbUpdateException.
        await Assert.ThrowsAsync<DbUpdateException>(() => jira.Create(NewJira()));
    }

    [Fact]
    public async Task Teams_webhooks_go_through_the_generic_repository_including_a_search()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var teams = host.Get<ITeamsRepository>();
        var first = await teams.Create(new Teams { Id = RepositoryHost.NewId(), Name = "alerts", WebhookUrl = "https://hook/1" }, default);
        await teams.Create(new Teams { Id = RepositoryHost.NewId(), Name = "reports", WebhookUrl = "https://hook/2" }, default);

        Assert.True(await teams.Update(new Teams { Id = first.Id, Name = "alerts", WebhookUrl = "https://hook/3", CreatedAt = first.CreatedAt, TenantId = first.TenantId }, default));

        Assert.Equal("https://hook/3", (await teams.GetById(first.Id, default))?.WebhookUrl);
        // Page 0 of size 1 sorted by Name returns "alerts" and reports that more rows follow. The
        // search text "anything" does not narrow this result.
        var (items, more) = await teams.GetAll(new QueryOptions(page: 0, pageSize: 1, sortBy: "Name", search: "anything"), default);
        Assert.Equal(("alerts", true), (Assert.Single(items).Name, more));
        Assert.Equal(2, (await teams.GetAll()).Items.Count());
        Assert.Equal("reports", (await teams.GetSingleByPredicate(t => t.WebhookUrl == "https://hook/2", default))?.Name);
        Assert.True(await teams.Delete(first.Id, default));
        Assert.False(await teams.Delete(first.Id, default));
        // Updating a row after it was deleted returns false.
        Assert.False(await teams.Update(first, default));
    }
}
