/*
 * Checks the settings, tenant, configuration, event and advanced-settings repositories, each
 * resolved from a provider that DataServices.CreateAsync builds over the test database. Each test
 * sets a fresh tenant name through TenantProvider so its rows do not meet those of other tests. It
 * then calls the repository methods in an order where later results depend on earlier calls, such
 * as an update that fails before any add and succeeds after it. The first test also switches
 * tenant on the same repository instance to show that reads follow the current tenant.
 */
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Mdss;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.Data.Repositories;

public class SettingsRepositoryTests
{
    [Fact]
    public async Task Encryption_key_and_single_user_session_are_kept_per_tenant()
    {
        TenantProvider.SetCurrentTenant("settings-" + Guid.NewGuid().ToString("N"));
        var services = await DataServices.CreateAsync();
        var settings = services.GetRequiredService<ISettingsRepository>();

        Assert.Null(await settings.GetEncryptionKey());
        // Update only changes an existing key: with no row yet for this tenant it returns false,
        // and the update to k2 succeeds only after AddEncryptionKey has stored k1.
        Assert.False(await settings.UpdateEncryptionKey("k0"));
        Assert.True(await settings.AddEncryptionKey("k1"));
        Assert.True(await settings.UpdateEncryptionKey("k2"));
        Assert.Equal("k2", (await settings.GetEncryptionKey())!.Value);
        Assert.True(await settings.HasAnyEncryptionKey());

        Assert.True(await settings.AddSingleUserSession(true));
        Assert.True(await settings.GetSingleUserSession());
        Assert.True(await settings.UpdateSingleUserSession(false));
        Assert.False(await settings.GetSingleUserSession());
        Assert.StartsWith("15.", (await settings.GetDatabaseVersion())!.Version);

        // The repository was resolved under the first tenant but is used after the switch; the
        // null key shows the tenant is read on each call, not captured when the service was built.
        TenantProvider.SetCurrentTenant("settings-other-" + Guid.NewGuid().ToString("N"));
        Assert.Null(await settings.GetEncryptionKey());
    }

    [Fact]
    public async Task The_telemetry_config_is_one_row_that_every_tenant_updates()
    {
        var services = await DataServices.CreateAsync();
        var settings = services.GetRequiredService<ISettingsRepository>();
        // Each pass sets a new tenant before updating, so the two updates come from different
        // tenants; the final read runs under the second tenant and expects the true it wrote last.
        foreach (var enabled in new[] { false, true })
        {
            TenantProvider.SetCurrentTenant("telemetry-" + Guid.NewGuid().ToString("N"));
            await settings.UpdateTelemetryConfig(new TelemetryConfig { IsEnabled = enabled });
        }

        Assert.True((await settings.GetTelemetryConfig()).IsEnabled);
    }

    [Fact]
    public async Task Single_row_configurations_tenants_and_events_are_stored_and_read_back()
    {
        TenantProvider.SetCurrentTenant("config-" + Guid.NewGuid().ToString("N"));
        var services = await DataServices.CreateAsync();

        var tenants = services.GetRequiredService<ITenantRepository>();
        // The customer name carries a new Guid so GetByName finds only this row in a database
        // other tests share.
        var tenant = new Tenant { Id = Guid.NewGuid().ToString(), CustomerName = "customer-" + Guid.NewGuid() };
        Assert.True(await tenants.Add(tenant));
        Assert.Equal(tenant.Id, (await tenants.GetByName(tenant.CustomerName))!.Id);
        Assert.True(await tenants.HasSystemTenant());
        Assert.True(await tenants.Delete(tenant.Id));
        Assert.Null(await tenants.GetById(tenant.Id));

        var retention = services.GetRequiredService<IRetentionConfigRepository>();
        // A fresh tenant has no retention config, so GetFirst returns null until one row is added.
        Assert.Null(await retention.GetFirst());
        Assert.True(await retention.Add(new RetentionConfig { Id = Guid.CreateVersion7().ToString() }));
        Assert.NotNull(await retention.GetFirst());

        var onboarding = services.GetRequiredService<IOnboardingRepository>();
        Assert.True(await onboarding.Add(new Onboarding { Id = Guid.CreateVersion7().ToString() }));
        Assert.NotNull(await onboarding.GetFirst());

        var sso = services.GetRequiredService<ISsoConfigRepository>();
        Assert.True(await sso.Add(new SsoConfig { Id = Guid.NewGuid().ToString() }));
        // Assert.Single relies on the fresh tenant: only the one SSO config added here may be
        // listed.
        Assert.Single(await sso.GetAll());

        var events = services.GetRequiredService<IEventsRepository>();
        var name = "event-" + Guid.NewGuid();
        Assert.True(await events.AddRange([new MdssEvent { Id = Guid.NewGuid().ToString(), EventName = name }]));
        var stored = Assert.Single(await events.GetByEventName(name));
        // Delete takes the Id of the row read back through the name, and afterwards the same name
        // lookup is empty.
        Assert.True(await events.Delete(stored.Id));
        Assert.Empty(await events.GetByEventName(name));
    }

    [Fact]
    public async Task Global_cross_domain_settings_are_stored_as_json_and_disabled_in_place()
    {
        TenantProvider.SetCurrentTenant("advanced-" + Guid.NewGuid().ToString("N"));
        var services = await DataServices.CreateAsync();
        var advanced = services.GetRequiredService<IAdvancedSettingsRepository>();

        // Disabling before any lowside configuration is stored returns false; after
        // SetGlobalLowsideConfiguration it returns true and changes only Enabled, as the kept
        // token shows.
        Assert.False(await advanced.DisableGlobalLowsideConfiguration());
        Assert.True(await advanced.SetGlobalLowsideConfiguration(new GlobalLowsideConfiguration
        {
            HighsideAddress = "http://highside.example:5051", AuthorizationToken = "token", Enabled = true
        }));
        Assert.True(await advanced.DisableGlobalLowsideConfiguration());
        var lowside = await advanced.GetGlobalLowsideConfiguration();
        Assert.False(lowside!.Enabled);
        Assert.Equal("token", lowside.AuthorizationToken);

        Assert.True(await advanced.SetGlobalHighsideConfiguration(new GlobalHighsideConfiguration
        {
            PushBehaviour = PushBehaviour.CreatePullRequest, Enabled = true
        }));
        Assert.Equal(PushBehaviour.CreatePullRequest, (await advanced.GetGlobalHighsideConfiguration())!.PushBehaviour);
    }
}
