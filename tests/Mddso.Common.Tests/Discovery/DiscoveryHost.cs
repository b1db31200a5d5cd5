/*
 * Provides a test host for the connector's discovery side, built from the library's services and
 * stubbed protocol parts, plus the helpers tests use to drive it. Start ensures the database,
 * builds and starts the host, and answers account lookups. A test then adds a workflow and a scan
 * and sets a listing in Shares.Listings for that scan id. It publishes a discovery request,
 * gathers what the host publishes with Collect, and polls with WaitUntil. Shares is one singleton
 * exposed as the discovery factory, the discovery itself and the storage-data factory, so the
 * listing the test sets is the one the library calls.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Nodes;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Events.Interfaces;
using Mddso.Common.Extensions;
using Mddso.Common.Helpers;
using Mddso.Common.Mediator.Integrations.Discovery.EnumerateReferences;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using Mddso.Common.Providers;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Classes.StrategyResolvers;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Mddso.Common.Services.Interfaces.StrategyResolvers;
using Mddso.Common.Tests.CrossDomain;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using static Mddso.Common.Tests.EventBus.BusHost;
using static Mddso.Common.Tests.Storage.StorageHost;

namespace Mddso.Common.Tests.Discovery;

/// <summary>
/// A connector host started as a service starts one: the library's DiscoveryService, handlers and resolvers over the
/// in-process bus and the test database, with this test's protocol parts (a share lister for the listings the test
/// sets, and enumerate strategies). The account service is answered here on its bus route. Start it after setting
/// the test's tenant: the bus consumers keep the tenant of the flow that starts them.
/// </summary>
internal sealed class DiscoveryHost : IAsyncDisposable
{
    /// <summary>
    /// Account name the host answers for; RequestDiscovery names it unless a test passes another.
    /// </summary>
    public const string Account = "discovery-account";

    private readonly IHost _host;

    private DiscoveryHost(IHost host) => _host = host;

    public IServiceProvider Services => _host.Services;
    /// <summary>
    /// Resolves the same Transfers instance that Start registers as the logger provider, so tests
    /// can look at what the host logged.
    /// </summary>
    public Transfers Logs => Services.GetRequiredService<Transfers>();
    public Shares Shares => Services.GetRequiredService<Shares>();
    /// <summary>
    /// The bus is taken from the factory on each access rather than stored.
    /// </summary>
    public IEventBus Bus => Services.GetRequiredService<IEventBusFactory>().GetEventBus();

    public static async Task<DiscoveryHost> Start(params ProtocolType[] protocols)
    {
        await TestDatabase.EnsureReadyAsync();
        // Created before the builder so this one instance can be registered both as itself and as
        // an ILoggerProvider.
        var transfers = new Transfers();
        // Shares is registered once and the two factory interfaces forward to it, so every
        // resolution reaches the same Listings. The keyed strategies tie ShareContent to
        // DirectFile and tie Workspaces and Branches to Git. The protocols given become the list
        // the capability resolver returns.
        var host = new HostBuilder().ConfigureServices(services => services
            .AddLogging()
            .AddInProcessEventBus()
            .AddSingleton<ICommonEventBusService, CommonEventBusService>()
            .AddSingleton<IStorageEventBusService, StorageEventBusService>()
            .AddPostgresDbServices()
            .AddDiscoverArchiveServices()
            .AddCrossDomainServices<FramingStrategy>()
            .AddCrossDomainBundleUploader<RecordingImport>()
            .AddMediatR(c => c.RegisterServicesFromAssembly(typeof(DiscoveryService).Assembly))
            .AddSingleton<IEventBusHostedService, DiscoveryService>()
            .AddTransient<IDiscoveryRequestFinishedHandler, DiscoveryRequestFinishedHandler>()
            .AddTransient<IEnumerateStorageContentStrategyResolver, EnumerateStorageContentStrategyResolver>()
            .AddTransient<IEnumerateWorkspaceStrategyResolver, EnumerateWorkspaceStrategyResolver>()
            .AddTransient<IEnumerateReferencesStrategyResolver, EnumerateReferencesStrategyResolver>()
            .AddSingleton(transfers)
            .AddSingleton<ILoggerProvider>(transfers)
            .AddSingleton<IServiceCapabilityResolver>(new Capabilities(protocols))
            .AddSingleton<ICredentialsDeserializer, LoginDeserializer>()
            .AddSingleton<IDiscoveryHelper, ShareHelper>()
            .AddSingleton<Shares>()
            .AddSingleton<IDiscoveryFactory>(s => s.GetRequiredService<Shares>())
            .AddSingleton<IStorageSpecificDiscoveryDataFactory>(s => s.GetRequiredService<Shares>())
            .AddKeyedSingleton<IEnumerateStorageContentStrategy, ShareContent>(ProtocolType.DirectFile)
            .AddKeyedSingleton<IEnumerateWorkspaceStrategy, Workspaces>(ProtocolType.Git)
            .AddKeyedSingleton<IEnumerateReferencesStrategy, Branches>(ProtocolType.Git)).Build();
        await host.StartAsync();

        var discoveryHost = new DiscoveryHost(host);
        // Only Account is in the map, paired with the login built from Password; tests that use
        // another account rely on its absence.
        await AnswerAccounts(discoveryHost.Bus, new Dictionary<string, string> { [Account] = Login(Password) });
        return discoveryHost;
    }

    /// <summary>A scan row (the scan engine owns the table) run by the given workflow, for the tenant of the calling flow.</summary>
    public Task<string> AddScan(string? workflowId) => TestDatabase.AddScanAsync(Services, "share-1", workflowId);

    /// <summary>A stored workflow whose discovery filter rescans after the given days (null: filter off).</summary>
    public async Task<string> AddWorkflow(int? daysBeforeRescan)
    {
        // Filled with just enough to store a workflow; AddWorkflow(3) gives IsEnabled true and
        // DaysBeforeRescan 3, while AddWorkflow(null) gives false and 0.
        var workflow = new Workflow
        {
            Id = Guid.NewGuid().ToString(), Name = "discovery", Description = "d", UserId = "u", ScanConfigurationId = "cfg",
            BlockedFileDefinition = BlockedFileDefinition.Strict, FileRemediations = FileRemediations.Default, Remediations = [],
            FileDiscoveryFilterConfiguration = new FileDiscoveryFilterConfiguration
                { IsEnabled = daysBeforeRescan is not null, DaysBeforeRescan = daysBeforeRescan ?? 0 }
        };
        await Services.GetRequiredService<IWorkflowRepository>().Create(workflow);
        // The id is generated before Create, so it can be returned without reading the workflow
        // back.
        return workflow.Id;
    }

    /// <summary>The discovery request the scanning side sends for a scan of the share on the protocol's route.</summary>
    public Task RequestDiscovery(string scanId, ProtocolType protocol = ProtocolType.DirectFile, string? scanMetadata = null,
        string account = Account, DiscoveryInformation? discoveryInformation = null) =>
        Bus.Publish(new RequestDiscoveryStartEvent
        {
            ScanMetadata = scanMetadata ?? JsonSerializer.Serialize(new ScanMessage { Id = scanId, ExecutionId = "run-1", ScanType = ScanTypeMessage.Instant }),
            StorageMetadata = JsonSerializer.Serialize(new { name = "share-1", accountId = account }),
            DiscoveryInformation = discoveryInformation ?? new StorageDiscoveryInformation { StorageProtocolType = protocol }
        }, Direct($"request_discovery_{protocol}_queue", "discovery_storage_discovery", $"request_discovery_{protocol}"));

    /// <summary>An RPC as the API side sends it, on the exchange and routing key given.</summary>
    public Task<TReply> Ask<TEvent, TReply>(TEvent request, string exchange, string routingKey)
        where TEvent : EventBusInternalMessage where TReply : RpcResponse, new() =>
        Bus.PublishRpc<TEvent, TReply>(request, Direct(routingKey.ToLower(), exchange, routingKey));

    /// <summary>Collects what the host publishes on a route, as the service that consumes it would.</summary>
    public async Task<ConcurrentQueue<T>> Collect<T>(string eventName, Func<T, Task>? onEach = null) where T : EventBusInternalMessage
    {
        // A concurrent queue, since the bus handler adds to it while the test thread reads its
        // count.
        var received = new ConcurrentQueue<T>();
        await Bus.Subscribe<T>(DiscoveryEvents.GetOptions(eventName), async (message, _) =>
        {
            received.Enqueue(message);
            // onEach is awaited inside the handler, so the handler does not complete until the
            // side effect, such as recording a file, has finished; with no onEach it completes at
            // once.
            await (onEach?.Invoke(message) ?? Task.CompletedTask);
        });
        return received;
    }

    public static async Task WaitUntil(Func<bool> condition)
    {
        // After 20 seconds the token cancels Task.Delay, which throws and fails the calling test
        // instead of letting it wait forever; the condition is checked before the first delay, so
        // one already true returns at once.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        while (!condition())
        {
            await Task.Delay(20, timeout.Token);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The host is stopped before it is disposed, so its hosted services are asked to shut down
        // first.
        await _host.StopAsync();
        _host.Dispose();
    }

    private sealed class Capabilities(ProtocolType[] protocols) : IServiceCapabilityResolver
    {
        /// <summary>
        /// Returns the protocols passed to Start, unchanged.
        /// </summary>
        public IEnumerable<ProtocolType> GetSupportedProtocolTypes() => protocols;
    }
}

/// <summary>
/// A record, so two logins with the same user and password are equal, which DiscoveryTests uses to
/// check the credentials the listing saw.
/// </summary>
internal sealed record LoginMessage(string User, string Password) : CredentialsMessage(default(CredentialsType));

internal sealed class LoginDeserializer(ILogger<LoginDeserializer> logger) : CredentialsDeserializerBase(logger)
{
    /// <summary>
    /// Maps every named ProtocolType and the two cast values to LoginMessage; ToImmutableDictionary
    /// throws on a duplicate key, so the cast values must differ from the named ones.
    /// </summary>
    protected override ImmutableDictionary<ProtocolType, Type> ProtocolTypeToCredentialsMessageTypeMap { get; } =
        Enum.GetValues<ProtocolType>().Concat([(ProtocolType)4, (ProtocolType)5]).ToImmutableDictionary(p => p, _ => typeof(LoginMessage));
}

internal sealed class ShareHelper(IReadCachedProvider<AccountDto> accounts, ICredentialsDeserializer deserializer, ILogger<DiscoveryHelperBase> logger)
    : DiscoveryHelperBase(accounts, deserializer, logger)
{
    /// <summary>
    /// Wraps the storage name, protocol and credentials in the generic message; the cast holds
    /// because LoginDeserializer maps every protocol to LoginMessage.
    /// </summary>
    protected override DiscoveryStorageMessage CreateDiscoveryStorageMessage(GenericStorage storage, ProtocolType protocolType,
        CredentialsMessage credentials) => new DiscoveryStorageMessage<LoginMessage>
    {
        Name = storage.Name, StorageType = new StorageTypeMessage(protocolType), Credentials = (LoginMessage)credentials
    };
}

internal sealed class ShareData(string storageId) : StorageSpecificDiscoveryData
{
    /// <summary>
    /// The storage id copied from the scan composite; DiscoveryTests checks that it is the scan's
    /// share.
    /// </summary>
    public string StorageId { get; } = storageId;
}

/// <summary>
/// The connector's discovery: what a listing of each scan's share finds is set by the test, per scan id.
/// </summary>
internal sealed class Shares : IDiscoveryFactory, IDiscovery, IStorageSpecificDiscoveryDataFactory
{
    /// <summary>
    /// Keyed by scan id; StartDiscovery indexes it directly, so a scan that reaches discovery
    /// without an entry makes the lookup throw KeyNotFoundException.
    /// </summary>
    public ConcurrentDictionary<string, Func<DiscoveryData, Task<DiscoveryRequestFinishedInformation>>> Listings { get; } = new();

    /// <summary>
    /// Returns this for every scan type and discovery information, so all discoveries go through
    /// Listings.
    /// </summary>
    public IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType, DiscoveryInformation discoveryInformation) => this;

    public StorageSpecificDiscoveryData CreateStorageSpecificDiscoveryData(ProtocolType protocolType, ScanCompositeProjectionSql scanComposite,
        DiscoveryInformation discoveryInformation) => new ShareData(scanComposite.StorageId);

    /// <summary>
    /// Returns whatever the test's listing returns for the library-built DiscoveryData, and an
    /// exception the listing throws passes straight out.
    /// </summary>
    public Task<DiscoveryRequestFinishedInformation> StartDiscovery(DiscoveryData discoveryData, ScanCompositeProjectionSql scanComposite,
        CancellationToken cancellationToken = default) => Listings[scanComposite.Id](discoveryData);
}

/// <summary>Lists a share's folders for the storage and the user the credentials name.</summary>
internal sealed class ShareContent : IEnumerateStorageContentStrategy
{
    /// <summary>
    /// Always succeeds, echoing the storage name and the credentials' user with two fixed folders;
    /// the cast throws if the credentials are missing or not a LoginMessage.
    /// </summary>
    public Task<EnumerateStorageContentRpcResponse> EnumerateStorageContent(StorageMessage storageMessage,
        EnumerateStorageContentEvent enumerateStorageContentEvent, CredentialsMessage? credentialMessage = null,
        CancellationToken cancellationToken = default) =>
        Task.FromResult(new EnumerateStorageContentRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            Content = new JsonObject { ["share"] = storageMessage.Name, ["user"] = ((LoginMessage)credentialMessage!).User, ["folders"] = new JsonArray("docs", "src") }
        });
}

/// <summary>The workspaces that open to the one password.</summary>
internal sealed class Workspaces : IEnumerateWorkspaceStrategy
{
    /// <summary>
    /// Password in the pattern is a statically imported constant; any other password or credentials
    /// type gets the Failure response with the invalid_credentials key.
    /// </summary>
    public Task<EnumerateStorageResourcesResponse> EnumerateWorkspaces(CredentialsMessage credentialMessage) =>
        Task.FromResult(credentialMessage is LoginMessage { Password: Password }
            ? new EnumerateStorageResourcesResponse { Result = RpcResponse.ResultType.Success, Resources = ["team-a", "team-b"] }
            : new EnumerateStorageResourcesResponse
                { Result = RpcResponse.ResultType.Failure, ResponseKey = "invalid_credentials", ResponseMessage = "Wrong password" });
}

/// <summary>A repository's branches, searched and paged with the library's helper.</summary>
internal sealed class Branches : IEnumerateReferencesStrategy
{
    /// <summary>
    /// Fixed branch names that EnumerateReferences searches and pages; the list holds both
    /// lower-case and capitalised release prefixes.
    /// </summary>
    public static readonly string[] All = ["main", "release/1.0", "release/2.0", "feature/login", "Release/3.0"];

    public Task<EnumerateRepositoryReferenceResponse> EnumerateReferences(EnumerateRepositoryReferencesQueryRequest request,
        CredentialsMessage credentials, CancellationToken cancellationToken)
    {
        var repository = request.EnumerateRepositoryReferencesEvent;
        // With no pagination in the event, Pagination.DefaultPagination is used; the helper's Page
        // and Total fill the response, and the default reference is always main.
        var found = ReferenceSearchHelper.SearchAndPaginate(All, repository.Search, repository.Pagination ?? Pagination.DefaultPagination);
        return Task.FromResult(new EnumerateRepositoryReferenceResponse
        {
            Result = RpcResponse.ResultType.Success, References = found.Page, TotalReferences = found.Total, DefaultReference = "main"
        });
    }
}
