using Grpc.Net.Client;
using Mddso.Common.Classes;
using Mddso.Common.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.Grpc;

/// <summary>
/// A gRPC host as a service builds one, on the one port of MDSSC_GRPC_PORT; so tests that start
/// one run one at a time (one collection).
/// </summary>
internal sealed class GrpcTestHost : IAsyncDisposable
{
    public const string Collection = "gRPC host";
    public static readonly string Address = $"http://127.0.0.1:{CommonEnvironmentVariables.GrpcHttpPort}";

    private readonly WebApplication _app;

    private GrpcTestHost(WebApplication app)
    {
        _app = app;
        Channel = GrpcChannel.ForAddress(Address);
    }

    public GrpcChannel Channel { get; }
    public IServiceProvider Services => _app.Services;

    public static async Task<GrpcTestHost> Start(GrpcServers[] servers, Action<IServiceCollection>? configureServices = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.ConfigureGrpcSlimWebHost();
        builder.Services.AddMddsoGrpcServer(servers);
        configureServices?.Invoke(builder.Services);

        var app = builder.Build();
        app.ConfigureGrpcSlimApp(servers);
        await app.StartAsync();
        return new GrpcTestHost(app);
    }

    public async ValueTask DisposeAsync()
    {
        Channel.Dispose();
        await _app.DisposeAsync();
    }
}
