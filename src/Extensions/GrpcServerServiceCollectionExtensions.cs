using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mddso.Common.Grpc.Server;
using Mddso.Common.Grpc.Client;
using Mddso.Common.Logging;

        namespace Mddso.Common.Extensions;

        public static class GrpcServerServiceCollectionExtensions
        {
    /// <summary>
    /// Configures Kestrel endpoints for gRPC-only hosts: an HTTP/2 gRPC port and,
    /// optionally, an additional HTTP/1.1 + HTTP/2 port.
    /// </summary>
    public static Microsoft.AspNetCore.Builder.WebApplicationBuilder ConfigureGrpcSlimWebHost(
        this Microsoft.AspNetCore.Builder.WebApplicationBuilder hostBuilder,
        int? http1Port = null)
    {
        // The port is read once when this method runs, not when Kestrel starts listening.
        var grpcPort = Mddso.Common.Classes.CommonEnvironmentVariables.GrpcHttpPort;

        hostBuilder.WebHost.ConfigureKestrel(options =>
        {
            if (http1Port.HasValue)
            {
                options.ListenAnyIP(http1Port.Value, listenOptions =>
                {
                    // These listeners have no TLS, and HTTP/2 negotiation needs TLS ALPN. Kestrel
                    // therefore serves only HTTP/1.1 on this port in practice.
                    listenOptions.Protocols = Microsoft.AspNetCore.Server.Kestrel.Core.HttpProtocols.Http1AndHttp2;
                });
            }

            // Port for gRPC (HTTP/2),
            options.ListenAnyIP(grpcPort, listenOptions =>
            {
                // Cleartext gRPC requires an Http2-only endpoint. With Http1AndHttp2 and no TLS,
                // Kestrel would fall back to HTTP/1.1 and gRPC calls would fail.
                listenOptions.Protocols = Microsoft.AspNetCore.Server.Kestrel.Core.HttpProtocols.Http2;
            });
        });

        return hostBuilder;
    }

    /// <summary>
    /// UseRouting must run before the gRPC endpoints are mapped. Only the servers listed in
    /// grpcServers are mapped, and an empty list maps none.
    /// </summary>
    public static Microsoft.AspNetCore.Builder.WebApplication ConfigureGrpcSlimApp(this Microsoft.AspNetCore.Builder.WebApplication app, params GrpcServers[] grpcServers)
    {
        // Minimal pipeline for gRPC-only hosts: routing + endpoints.
        app.UseRouting();
        app.MapMddsoGrpcServices(grpcServers);
        return app;
    }

    /// <summary>
    /// Services are scoped, giving one instance per gRPC call. TryAddScoped keeps a single
    /// registration when this is called again for the same server.
    /// </summary>
    public static IServiceCollection AddMddsoGrpcServer(this IServiceCollection services, params GrpcServers[] grpcServers)
    {
        services.AddGrpc(options =>
        {
        });

        if (grpcServers.Contains(GrpcServers.ObjectOperations))
        {
            // Register ObjectOperationsService as a service (gRPC services are resolved from DI)
            services.TryAddScoped<ObjectOperationsService>();
        }
        if (grpcServers.Contains(GrpcServers.InternalFileTransfer))
        {
            // Register InternalFileTransferService as a service (gRPC services are resolved from DI)
            services.TryAddScoped<InternalFileTransferService>();
        }
        return services;
    }

    /// <summary>
    /// Registers MDDSO gRPC clients with optional OpenTelemetry tracing.
    /// Service implementations are registered with their interfaces for proper DI injection.
    ///
    /// Tracing is applied via the <see cref="Logging.TracingProxyExtensions"/> proxy pattern,
    /// which wraps corresponding service implementation in a DispatchProxy that creates
    /// Activity spans for each method call.
    /// </summary>
    public static IServiceCollection AddMddsoGrpcClients(this IServiceCollection services, params GrpcClients[] grpcClients)
    {
        if (grpcClients.Contains(GrpcClients.InternalFileTransfer))
        {
            // Only InternalFileTransfer has a client here. Other GrpcClients values register
            // nothing.
            services.AddTraced<IInternalFileTransferClient, InternalFileTransferClient>(Microsoft.Extensions.DependencyInjection.ServiceLifetime.Singleton);
        }

        return services;
    }

    /// <summary>
    /// This must list the same servers passed to AddMddsoGrpcServer, so that each mapped service
    /// has its scoped registration.
    /// </summary>
    public static Microsoft.AspNetCore.Routing.IEndpointRouteBuilder MapMddsoGrpcServices(this Microsoft.AspNetCore.Routing.IEndpointRouteBuilder endpoints, params GrpcServers[] grpcServers)
    {
        if (grpcServers.Contains(GrpcServers.ObjectOperations))
        {
            endpoints.MapGrpcService<ObjectOperationsService>();
        }
        if (grpcServers.Contains(GrpcServers.InternalFileTransfer))
        {
            endpoints.MapGrpcService<InternalFileTransferService>();
        }
        return endpoints;
    }
}
