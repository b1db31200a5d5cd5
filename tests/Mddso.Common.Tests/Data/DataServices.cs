using Mddso.Common.Providers;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.Data;

/// <summary>
/// The data services as a host registers them (AddPostgresDbServices), over the test database; one container
/// for the run, so its connection pools are shared. The tenant is the one each test sets for its own flow.
/// </summary>
internal static class DataServices
{
    private static readonly Lazy<Task<ServiceProvider>> Services = new(async () =>
    {
        await TestDatabase.EnsureReadyAsync();
        return new ServiceCollection().AddLogging().AddPostgresDbServices().BuildServiceProvider();
    });

    public static Task<ServiceProvider> CreateAsync() => Services.Value;
}
