/*
 * Tests the package repository and the global label key repository, each within a fresh tenant
 * from RepositoryHost. NewPackage builds packages that share one name, version and ecosystem, so
 * only their Id and Uid tell them apart. Each one has a single repository reference holding one
 * scan id, which lets the tests check how repeated creates merge scans and CVEs. NewKey saves a
 * label key first, because package labels refer to keys by id. The key tests show which label keys
 * count as system keys: those that cannot be deleted, renamed or retyped, and how a type change or
 * a key delete reaches the labels that use the key.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;

namespace Mddso.Common.Tests.Data.Repositories;

public class PackageRepositoryTests
{
    /// <summary>
    /// Each CVE id given here becomes a High-severity nvd entry. The single repository reference
    /// always points at connection "c", repository "repo" and reference "main".
    /// </summary>
    private static Package NewPackage(string id, string scanId, params string[] cves) => new()
    {
        Id = id, Name = "left-pad", Version = "1.0.0", Ecosystem = "npm", Uid = $"uid-{id}",
        Vulnerabilities = cves.Select(c => new Cve { Id = c, Severity = Severity.High, Source = "nvd" }).ToList(),
        Repositories =
        [
            new RepositoryReference
            {
                Connection = "c", Repository = "repo", RepositoryId = "repo-id", Reference = "main", Scanned = DateTime.UtcNow, ScanIds = [scanId]
            }
        ]
    };

    /// <summary>
    /// The key is created in the repository before it is returned, so its Id can be used as a label
    /// Key right away.
    /// </summary>
    private static async Task<GlobalLabelKey> NewKey(IGlobalLabelKeysRepository keys, string name, string valueType = "Text",
        List<string>? options = null)
    {
        var key = new GlobalLabelKey { Id = RepositoryHost.NewId(), Name = name, ValueType = valueType, Options = options };
        await keys.CreateGlobalLabelKey(key);
        return key;
    }

    [Fact]
    public async Task Creating_a_known_package_merges_its_scans_and_cves()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var packages = host.Get<IPackageRepository>();
        var id = RepositoryHost.NewId();

        // The second create uses the same id. It is expected to merge into the first: CVE-1 is
        // kept once, CVE-2 is added, and scan-2 joins scan-1.
        await packages.CreatePackage(NewPackage(id, "scan-1", "CVE-1"));
        await packages.CreatePackage(NewPackage(id, "scan-2", "CVE-1", "CVE-2"));
        // This is a separate package under scan-2 with no CVEs. The scan-2 package count below is
        // therefore 2, but its vulnerable count is 1.
        await packages.CreatePackage(NewPackage(RepositoryHost.NewId(), "scan-2"));
        // Appends scan-3 to the existing (c, repo, main) reference instead of adding a second
        // reference.
        await packages.AddScanToPackageRepository(id, "c", "repo", "main", "scan-3");

        var stored = await packages.GetPackageById(id);
        Assert.Equal(["CVE-1", "CVE-2"], stored!.Vulnerabilities!.Select(v => v.Id).Order());
        Assert.Equal(["scan-1", "scan-2", "scan-3"], Assert.Single(stored.Repositories!).ScanIds);
        Assert.Equal(id, (await packages.GetPackageByUid($"uid-{id}"))?.Id);
        // Two rows match, because both ids share the same ecosystem and name.
        Assert.Equal(2, (await packages.GetFilteredPackages(p => p.Ecosystem == "npm" && p.Name == "left-pad")).Count);
        Assert.Equal(2, await packages.CountPackagesForScan("scan-2"));
        Assert.Equal(1, await packages.CountVulnerablePackagesForScan("scan-2"));
        // A name made only of whitespace is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => packages.CreatePackage(new Package { Id = "x", Name = " ", Version = "1", Ecosystem = "npm", Uid = "u" }));
    }

    [Fact]
    public async Task A_new_package_keeps_its_operating_system()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var packages = host.Get<IPackageRepository>();
        var id = RepositoryHost.NewId();

        await packages.CreatePackage(new Package { Id = id, Name = "libc6", Version = "2.36", Ecosystem = "deb", Uid = $"uid-{id}", OsName = "debian", OsVersion = "12" });

        var stored = await packages.GetPackageById(id);
        Assert.Equal(("debian", "12"), (stored!.OsName, stored.OsVersion));
    }

    [Fact]
    public async Task Deleting_a_package_removes_the_label_keys_no_other_package_uses()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var packages = host.Get<IPackageRepository>();
        var keys = host.Get<IGlobalLabelKeysRepository>();
        // The three keys play different roles. "team" is used only by the package that gets
        // deleted, "owner" is also used by the kept package, and "Maintainer" is expected to
        // survive on its name alone.
        var orphan = await NewKey(keys, "team");
        var shared = await NewKey(keys, "owner");
        var system = await NewKey(keys, "Maintainer");
        var (deleted, kept) = (RepositoryHost.NewId(), RepositoryHost.NewId());
        await packages.CreatePackage(NewPackage(deleted, "scan-1"));
        await packages.CreatePackage(NewPackage(kept, "scan-1"));
        foreach (var key in new[] { orphan, shared, system })
        {
            await packages.AddPackageLabel(deleted, new PackageLabel { Key = key.Id, Value = "v", ValueType = "Text" });
        }

        await packages.AddPackageLabel(kept, new PackageLabel { Key = shared.Id, Value = "v", ValueType = "Text" });

        // Deleting the package should also remove any label key left unused, unless that key is a
        // system key.
        await packages.DeletePackageById(deleted);

        Assert.Null(await packages.GetPackageById(deleted));
        Assert.Null(await keys.GetGlobalLabelKeyById(orphan.Id));
        Assert.NotNull(await keys.GetGlobalLabelKeyById(shared.Id));
        // The "Maintainer" key outlives its only user. NewKey sets nothing but the id, name and
        // type, so its name alone must mark it as a system key.
        Assert.NotNull(await keys.GetGlobalLabelKeyById(system.Id));
    }

    [Fact]
    public async Task Labels_are_set_changed_found_and_removed_by_key()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var packages = host.Get<IPackageRepository>();
        var id = RepositoryHost.NewId();
        await packages.CreatePackage(NewPackage(id, "scan-1"));

        await packages.AddPackageLabel(id, new PackageLabel { Key = "Tier", Value = "gold", ValueType = "Text" });
        // The key is given as "tier", but the label was stored as "Tier", so key matching is
        // expected to ignore case.
        await packages.UpdatePackageLabel(id, "tier", "silver");

        // Finds the package through an upper-case key and a partial value: "silv" matches
        // "silver".
        Assert.Equal(id, Assert.Single(await packages.SearchPackagesByLabel("TIER", "silv")).Id);
        // The result is keyed by (ecosystem, name, version). This tenant holds only one left-pad
        // package, so there is exactly one entry, and it has one label.
        var byKey = await packages.GetLabelsByEcosystemNameVersion([new PackageKey("npm", "left-pad", "1.0.0")]);
        Assert.Equal("silver", Assert.Single(Assert.Single(byKey).Value).Value);
        await packages.DeletePackageLabel(id, "Tier");
        Assert.Empty(await packages.GetPackageLabels(id));
        // Deleting a label that is already gone throws rather than doing nothing.
        await Assert.ThrowsAsync<InvalidOperationException>(() => packages.DeletePackageLabel(id, "Tier"));
    }

    [Fact]
    public async Task System_label_keys_cannot_be_deleted_renamed_or_retyped()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var keys = host.Get<IGlobalLabelKeysRepository>();
        // "End of Life" is given the Date type, and that name is treated as a system key.
        var system = await NewKey(keys, "End of Life", "Date");

        await Assert.ThrowsAsync<InvalidOperationException>(() => keys.DeleteGlobalLabelKey(system.Id));
        // Changing only the type is refused, and renaming with the type kept is refused as well.
        await Assert.ThrowsAsync<InvalidOperationException>(() => keys.UpdateGlobalLabelKey(
            new GlobalLabelKey { Id = system.Id, Name = system.Name, ValueType = "Text" }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => keys.UpdateGlobalLabelKey(
            new GlobalLabelKey { Id = system.Id, Name = "Retired", ValueType = "Date" }));
        // The description can still change, as long as the name and type stay the same.
        await keys.UpdateGlobalLabelKey(new GlobalLabelKey { Id = system.Id, Name = system.Name, ValueType = "Date", Description = "eol" });

        Assert.Equal(("Date", "eol"), ((await keys.GetGlobalLabelKeyByName("End of Life"))!.ValueType, (await keys.GetGlobalLabelKeyById(system.Id))!.Description));
        Assert.False(await keys.CanDeleteGlobalLabelKey(system.Id));
    }

    [Fact]
    public async Task Changing_a_key_type_resets_its_labels_and_deleting_the_key_removes_them()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var packages = host.Get<IPackageRepository>();
        var keys = host.Get<IGlobalLabelKeysRepository>();
        var key = await NewKey(keys, "stage");
        var id = RepositoryHost.NewId();
        await packages.CreatePackage(NewPackage(id, "scan-1"));
        await packages.AddPackageLabel(id, new PackageLabel { Key = key.Id, Value = "free text", ValueType = "Text" });

        // Switching to Dropdown without options is rejected. The stored "free text" value would
        // have no option to map to.
        await Assert.ThrowsAsync<ArgumentException>(() => keys.UpdateGlobalLabelKey(
            new GlobalLabelKey { Id = key.Id, Name = key.Name, ValueType = "Dropdown" }));
        // Once options are supplied, the type change goes through, and existing labels are reset
        // to the first option.
        await keys.UpdateGlobalLabelKey(new GlobalLabelKey { Id = key.Id, Name = key.Name, ValueType = "Dropdown", Options = ["dev", "prod"] });

        var label = Assert.Single(await packages.GetPackageLabels(id));
        // "free text" became "dev", which is the first entry in the options list.
        Assert.Equal(("Dropdown", "dev"), (label.ValueType, label.Value));
        Assert.True(await keys.IsGlobalLabelKeyInUse(key.Id));
        // The key is in use, yet deleting it still works and takes its package labels with it.
        await keys.DeleteGlobalLabelKey(key.Id);
        Assert.Empty(await packages.GetPackageLabels(id));
        Assert.Null(await keys.GetGlobalLabelKeyById(key.Id));
    }
}
