using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mddso.Common.Mediator.CrossDomain.DownloadBundle;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Caching;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Grpc.Client;
using Mddso.Common.Grpc.Server;
using Mddso.Common.Helpers;

namespace Mddso.Common.Extensions;

/// <summary>
/// Every registration in this class keys on the service type. TryAdd* keeps the first registration
/// it finds, while plain Add* appends another descriptor each time it is called.
/// </summary>
public static class CrossDomainServiceRegistrations
{
    /// <summary>
    /// Registers cross-domain tracking services with TryAdd*, which is safe to call multiple times.
    /// This method contains only the new tracking service registrations and doesn't duplicate
    /// existing services that are already registered elsewhere in the application.
    /// </summary>
    public static IServiceCollection AddCrossDomainTransferTracker(this IServiceCollection services)
    {
        // Register cache service dependencies for cross-domain transfer tracker
        services.TryAddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
        services.TryAddTransient<ICacheServiceFactory, CacheServiceFactory>();

        // Register new cross-domain tracking services (TryAdd* is idempotent)
        services.TryAddSingleton<ICrossDomainLogWriter, CrossDomainLogWriter>();
        services.TryAddSingleton<ICrossDomainTransferStatusService, CrossDomainTransferStatusService>();
        services.TryAddSingleton<ICrossDomainTransferTracker, CrossDomainTransferTracker>();

        return services;
    }

    /// <summary>
    /// Mixes Add and TryAdd. Repeated calls append another IInternalFileReconstructor and
    /// IFileTransferStrategy each time, but leave the TryAdd services as first registered.
    /// </summary>
    public static IServiceCollection AddCrossDomainServices<
        TFileTransferStrategy>(
        this IServiceCollection services)
        where TFileTransferStrategy : class, Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies.IFileTransferStrategy
    {
        // Ensure cross-domain tracking services are registered (idempotent: TryAdd* is safe to call multiple times)
        // Called first so dependencies are available for other services like CrossDomainNotificationService
        services.AddCrossDomainTransferTracker();

        // Register cross-domain services
        services.AddTransient<IInternalFileReconstructor, InternalFileReconstructor>();
        // A plain Add means a second call with a different TFileTransferStrategy adds a second
        // strategy. Single resolution returns the last one added, and IEnumerable resolution
        // returns all of them.
        services.AddTransient<Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies.IFileTransferStrategy, TFileTransferStrategy>();
        // A host can replace any of these TryAdd registrations by registering its own
        // implementation before calling this method.
        services.TryAddTransient<IReadCachedProvider<AccountDto>, AccountDtoCachedProvider>();
        services.TryAddSingleton<IStorageClient, StorageClient>();
        services.TryAddTransient<ILowsideConfigService, LowsideConfigService>();
        services.TryAddTransient<IHighsideConfigService, HighsideConfigService>();
        services.TryAddTransient<ICrossDomainNotificationService, CrossDomainNotificationService>();

        return services;
    }

    /// <summary>
    /// Both registrations below use a plain Add, so calling this method twice leaves two
    /// descriptors for each interface. The last one added is the one injected.
    /// </summary>
    public static IServiceCollection AddCrossDomainBundleUploader<TImportStrategy>(this IServiceCollection services)
        where TImportStrategy : class, IBundleImportStrategy
    {
        services.RegisterServiceHandlers(typeof(CrossDomainBundleDownloadCommandHandler));

        services.AddTransient<IBundleImportStrategy, TImportStrategy>();
        services.AddTransient<ICrossDomainBundleUploader, CrossDomainBundleHandler>();

        return services;
    }
}
