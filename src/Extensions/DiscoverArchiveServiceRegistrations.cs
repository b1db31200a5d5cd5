/*
 * Registers the services behind archive discovery in the DI container: DNS resolution, object
 * downloaders, archive extractors, file and scan-reuse repositories, discovery selectors, the
 * object-operations gRPC server and the MediatR handler for discover-archive commands. Most calls
 * use TryAdd*, so a registration made earlier wins and a repeated call adds nothing. The two
 * AddKeyedTransient calls are the exception: each call adds another keyed entry.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mddso.Common.Helpers;
using Mddso.Common.Helpers.Files;
using Mddso.Common.Mediator.DiscoverArchive;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Mdss;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Mddso.Common.Grpc.Server;

namespace Mddso.Common.Extensions;

public static class DiscoverArchiveServiceRegistrations
{
    public static IServiceCollection AddDiscoverArchiveServices(this IServiceCollection services)
    {
        services.TryAddSingleton<IDnsResolver, DnsResolver>();

        // IObjectDownloader is registered in two ways, unkeyed as the default and keyed by
        // DownloadProtocol.NoSize, and the concrete class can also be resolved on its own.
        services.TryAddTransient<IObjectDownloader, RestNoSizeObjectDownloader>();
        services.TryAddTransient<RestNoSizeObjectDownloader>();


        services.AddKeyedTransient<IObjectDownloader, RestNoSizeObjectDownloader>(DownloadProtocol.NoSize);
        services.TryAddTransient<IObjectDownloaderFactory, ObjectDownloaderFactory>();

        services.TryAddTransient<IExtractorFactory, ExtractorFactory>();
        // This extractor is keyed by the string "StreamDownloadResult", so only consumers that
        // resolve with that exact key receive it.
        services.AddKeyedTransient<IExtractor, ArchiveExtractor>("StreamDownloadResult");

        services.TryAddTransient<IFileHashHelper, FileHashHelper>();
        services.TryAddTransient<IFileRepository, FileRepository>();
        services.TryAddTransient<IFileAdvancedRepository, FileAdvancedRepository>();
        services.TryAddTransient<IFileHelper, FileHelper>();
        services.TryAddTransient<IArchiveHelper, ArchiveHelper>();
        // The selectors are registered as concrete classes with no interface, so only code that
        // asks for the class itself can resolve them.
        services.TryAddTransient<HashFileDiscoverySelector>();
        services.TryAddTransient<NoOperationFileDiscoverySelector>();
        services.TryAddTransient<ReuseCacheDiscoverySelector>();

        services.TryAddTransient<IScanReuseCacheRepository, ScanReuseCacheRepository>();

        services.TryAddTransient<IArchiveExtractorFactory, ArchiveExtractorFactory>();
        services.TryAddSingleton<IResourceTracker, ResourceTracker>();
        services.TryAddTransient<IFileDiscoverySelectorFactory, FileDiscoverySelectorFactory>();

        // gRPC server-side registration
        services.AddMddsoGrpcServer(GrpcServers.ObjectOperations);

        // Ensure DiscoverArchiveCommandHandler is registered
        services.TryAddTransient<
            MediatR.IRequestHandler<
                DiscoverArchiveCommandRequest,
                DiscoverArchiveCommandResponse>,
            DiscoverArchiveCommandHandler>();

        return services;
    }
}
