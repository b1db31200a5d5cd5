/*
 * Builds and drives a connector host for the storage tests. Start builds a generic host from the
 * bus services, MediatR handlers from the library's assembly, the library's StorageService as the
 * hosted bus service, and this file's protocol parts. After starting, it subscribes an account
 * service answer on the host's bus. Tests then send RPCs through Send or its create and edit
 * wrappers and read each Reply as JSON. The host must be started before anything is sent and
 * disposed to stop it.
 */
using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mddso.Common.Events;
using Mddso.Common.Events.Accounts.AccountDbQuery;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Classes.StrategyResolvers;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Mddso.Common.Services.Interfaces.StrategyResolvers;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Mddso.Common.Tests.EventBus;
using static Mddso.Common.Tests.EventBus.BusHost;

namespace Mddso.Common.Tests.Storage;

/// <summary>
/// A connector host started as a service starts one: the library's StorageService, handlers and resolver over the
/// in-process bus, with this test's protocol parts. DirectFile has a connection test; <see cref="Untestable"/> is
/// served but has none. The account service is answered here on its bus route.
/// </summary>
internal sealed class StorageHost : IAsyncDisposable
{
    public const ProtocolType Untestable = (ProtocolType)1;
    public const string Password = "secret";
    public const string GoodAccount = "storage-tests-good";
    public const string StaleAccount = "storage-tests-stale";
    public const string GarbledAccount = "storage-tests-garbled";

    /// <summary>
    /// The good account's credentials carry the password PasswordCheck accepts. The stale one
    /// carries another password, so its connection test fails, and the garbled one is not JSON, so
    /// reading it fails.
    /// </summary>
    private static readonly Dictionary<string, string> AccountCredentials = new()
    {
        [GoodAccount] = Login(Password), [StaleAccount] = Login("expired"), [GarbledAccount] = "not json"
    };

    private readonly IHost _host;

    private StorageHost(IHost host) => _host = host;

    /// <summary>
    /// Resolved from the host's factory on each use.
    /// </summary>
    private IEventBus Bus => _host.Services.GetRequiredService<IEventBusFactory>().GetEventBus();

    public static async Task<StorageHost> Start()
    {
        // Only DirectFile gets a keyed connection test, so Untestable is served but finds no
        // strategy.
        var host = new HostBuilder().ConfigureServices(services => services
            .AddBusServices()
            .AddMediatR(c => c.RegisterServicesFromAssembly(typeof(StorageService).Assembly))
            .AddTransient<ITestConnectionStrategyResolver, TestConnectionStrategyResolver>()
            .AddSingleton<IEventBusHostedService, StorageService>()
            .AddSingleton<IServiceCapabilityResolver, Capabilities>()
            .AddSingleton<IServiceEqualityComparer, SameName>()
            .AddSingleton<ICredentialsDeserializer, LoginDeserializer>()
            .AddKeyedSingleton<ITestConnectionStrategy, PasswordCheck>(ProtocolType.DirectFile)).Build();
        await host.StartAsync();

        var storageHost = new StorageHost(host);
        // Subscribed after StartAsync on the started host's bus and before the host is returned,
        // so the first request a test sends already finds the account route.
        await AnswerAccounts(storageHost.Bus, AccountCredentials);
        return storageHost;
    }

    /// <summary>The account service on its bus route: the stored credentials of the accounts given, none for others.</summary>
    public static Task AnswerAccounts(IEventBus bus, IReadOnlyDictionary<string, string> accountCredentials) =>
        bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
            Direct("account_db_query_queue", "accounts", "account_db_query"), (request, _) => Task.FromResult(
                new AccountDbQueryRpcResponse
                {
                    Content = accountCredentials.TryGetValue(request.Content!.Value.GetProperty("AccountId").GetString()!, out var credentials)
                        ? JsonSerializer.SerializeToElement(new AccountDto { Credentials = credentials })
                        : null
                }));

    /// <summary>
    /// Produces {"user":"scanner","password":...}, the shape LoginMessage is read from.
    /// </summary>
    public static string Login(string password) => JsonSerializer.Serialize(new { user = "scanner", password });

    /// <summary>A storage as the storage-management side describes it; test storages are named after their share.</summary>
    public static StorageInformation Nas(string share, string? accountId, ProtocolType protocol = ProtocolType.DirectFile) => new()
    {
        Name = share, Source = $"/mnt/{share}", VendorType = default, ProtocolType = protocol, StorageFunctionality = "scan",
        GroupId = "group-1", AccountId = accountId, StorageStatus = new StorageStatus(), WorkflowId = "workflow-1"
    };

    /// <summary>
    /// An existing storage, always under GoodAccount. Since SameName compares names only, the share
    /// name alone decides whether a location is taken.
    /// </summary>
    public static StorageMessage Stored(string id, string share) => new()
    {
        Id = id, Name = share, StorageFunctionality = "scan", Source = "\"\"", AccountId = GoodAccount, GroupId = "group-1",
        StorageType = new StorageType { Name = share, CategoryType = 0, ProtocolType = 0, VendorType = 0 },
        StorageStatus = new StorageStatus()
    };

    /// <summary>
    /// Routed to create_storage_{protocol} on storages_specific_storage, for example
    /// create_storage_DirectFile.
    /// </summary>
    public Task<Reply> CreateStorage(StorageInformation storage, StorageMessage[] existing) =>
        Send(new CreateStorageEvent { StorageInformation = storage, SameAccountStorages = existing, ProtocolType = storage.ProtocolType },
            "storages_specific_storage", $"create_storage_{storage.ProtocolType}");

    public Task<Reply> EditStorage(string id, StorageInformation storage, StorageMessage[] existing) =>
        Send(new EditStorageEvent
        {
            StorageInformation = storage, Storage = existing.Single(s => s.Id == id), ExistingStorages = existing,
            ProtocolType = storage.ProtocolType
        }, "storages_specific_storage", $"edit_storage_{storage.ProtocolType}");

    /// <summary>An RPC as the storage-management side sends it, on the exchange and routing key given.</summary>
    public Task<Reply> Send<TEvent>(TEvent request, string exchange, string routingKey) where TEvent : EventBusInternalMessage =>
        Bus.PublishRpc<TEvent, Reply>(request, Direct($"{routingKey}_queue", exchange, routingKey));

    public async ValueTask DisposeAsync()
    {
        // Stopping first lets the hosted services shut down before the container is disposed.
        await _host.StopAsync();
        _host.Dispose();
    }

    private sealed class Capabilities : IServiceCapabilityResolver
    {
        public IEnumerable<ProtocolType> GetSupportedProtocolTypes() => [ProtocolType.DirectFile, Untestable];
    }

    private sealed class SameName : IServiceEqualityComparer
    {
        public bool HasSameLocation(StorageMessage storage, IEnumerable<StorageMessage> storages) =>
            storages.Any(s => s.Name == storage.Name);
    }

    private sealed record LoginMessage(string User, string Password) : CredentialsMessage(default(CredentialsType));

    private sealed class LoginDeserializer(ILogger<LoginDeserializer> logger) : CredentialsDeserializerBase(logger)
    {
        /// <summary>
        /// Both served protocols map to LoginMessage, so credentials for either one can be read.
        /// </summary>
        protected override ImmutableDictionary<ProtocolType, Type> ProtocolTypeToCredentialsMessageTypeMap { get; } =
            ImmutableDictionary<ProtocolType, Type>.Empty.Add(ProtocolType.DirectFile, typeof(LoginMessage)).Add(Untestable, typeof(LoginMessage));
    }

    /// <summary>Every share opens to the one password.</summary>
    private sealed class PasswordCheck : ITestConnectionStrategy
    {
        public Task<TestConnectionCommandResponse> TestConnection(TestConnectionCommandRequest request, CancellationToken cancellationToken) =>
            Task.FromResult(request.Credentials is LoginMessage { Password: Password }
                ? new TestConnectionCommandResponse { Result = RpcResponse.ResultType.Success }
                : new TestConnectionCommandResponse
                {
                    Result = RpcResponse.ResultType.Failure, ResponseKey = "invalid_credentials",
                    ResponseMessage = $"Invalid credentials for {request.Service.Source}"
                });
    }
}

/// <summary>
/// A reply as the storage-management side reads it: the result, and the rest as JSON. The library's StorageMessage
/// holds an abstract credentials record, which System.Text.Json cannot read back into the library's own types.
/// </summary>
internal sealed class Reply : RpcResponse
{
    /// <summary>
    /// Collects every reply property that RpcResponse does not declare, and the indexer throws
    /// KeyNotFoundException for a name the reply lacks.
    /// </summary>
    [JsonExtensionData] public Dictionary<string, JsonElement> Body { get; set; } = [];

    public JsonElement this[string name] => Body[name];
}
