using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Data.Entities;
using Mddso.Common.Extensions;
using Mddso.Common.Mediator.DiscoverArchive;
using Mddso.Common.Providers;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.Archive;

/// <summary>
/// The archive-discovery services as a host registers them: the data services, the discovery and HTTP-client
/// registrations, MediatR over the library, and the AES factory that the maker's package supplies.
/// </summary>
internal static class ArchiveServices
{
    private static readonly Lazy<Task<ServiceProvider>> Shared = new(async () =>
        (await new ServiceCollection().AddLogging().AddArchiveDiscoveryAsync()).BuildServiceProvider());

    // The gRPC credentials of each advertised file carry a password encrypted with this key.
    static ArchiveServices() => Environment.SetEnvironmentVariable("MDSSC_CREDENTIALS_KEY",
        Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray()));

    /// <summary>One container for the tests that need no host of their own.</summary>
    public static Task<ServiceProvider> SharedAsync() => Shared.Value;

    public static async Task<IServiceCollection> AddArchiveDiscoveryAsync(this IServiceCollection services)
    {
        // The test database sets the connection string that AddPostgresDbServices reads.
        await TestDatabase.EnsureReadyAsync();
        return services.AddPostgresDbServices().AddDiscoverArchiveServices().AddHttpClients()
            .AddSingleton<IManagedAesFactory, ManagedAesFactory>()
            .AddMediatR(c => c.RegisterServicesFromAssemblyContaining<DiscoverArchiveCommandHandler>());
    }

    /// <summary>A scan row (the scan engine owns the table) for the tenant of the calling flow.</summary>
    public static Task<string> AddScan(IServiceProvider services, ScanningState state) =>
        TestDatabase.AddScanAsync(services, "storage-1", "wf", state);

    /// <summary>A folder with one file under the data root, as an extraction leaves it.</summary>
    public static string NewFolder()
    {
        var folder = Path.Combine(TestEnvironment.ObjectDataRoot, Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "entry.txt"), "entry");
        return folder;
    }

    public static async Task WaitUntil(Func<bool> condition)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        while (!condition())
        {
            await Task.Delay(50, timeout.Token);
        }
    }
}
