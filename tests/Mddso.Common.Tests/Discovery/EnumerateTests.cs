/*
 * Drives a connector host started for DirectFile and Git over the bus as the API side would,
 * sending content, workspace and repository-reference requests and checking the replies. Each
 * request is built as an event and sent with the host's Ask on ApiExchange, with a routing key
 * ending in a protocol name, and the reply's result, message and payload are compared.
 * InitializeAsync sets a fresh tenant and then starts the host before each test, and DisposeAsync
 * tears the host down after it. The last test also checks which protocol answers the
 * service-address RPC and which consumes cross-domain bundles, reading the host's captured log.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Classes;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Classes;
using Microsoft.Extensions.DependencyInjection;
using static jalridex.mdss.eventbus.common.RpcResponse.ResultType;
using static Mddso.Common.Tests.Discovery.DiscoveryHost;
using static Mddso.Common.Tests.Storage.StorageHost;
using static Mddso.Common.Tests.EventBus.BusHost;

namespace Mddso.Common.Tests.Discovery;

/// <summary>
/// The API side asks a started connector host (serving DirectFile and Git) over the bus, on the routes
/// StorageEventBusService binds for each protocol the host serves.
/// </summary>
public sealed class EnumerateTests : IAsyncLifetime
{
    /// <summary>
    /// Exchange every enumeration request in this class is published on; the routing keys in the
    /// helpers below pick the protocol queue.
    /// </summary>
    private const string ApiExchange = "api_to_specific_storage";

    /// <summary>
    /// Assigned in InitializeAsync, which xUnit runs before each test method, so no test sees the
    /// null! placeholder.
    /// </summary>
    private DiscoveryHost _host = null!;

    public async Task InitializeAsync()
    {
        // The tenant is set before the host starts, and a new Guid each time gives every test its
        // own tenant id.
        TenantProvider.SetCurrentTenant("enumerate-" + Guid.NewGuid().ToString("N"));
        // The host serves exactly these two protocols; the error-reply test depends on which
        // strategies each of them has.
        _host = await Start(ProtocolType.DirectFile, ProtocolType.Git);
    }

    public async Task DisposeAsync() => await _host.DisposeAsync();

    [Fact]
    public async Task Storage_content_is_listed_by_the_protocols_strategy_with_the_storage_accounts_credentials()
    {
        // Share(Account) names the account the host holds credentials for, so the reply shows the
        // share listed with that account's user.
        var reply = await Content(Share(Account));

        Assert.Equal(Success, reply.Result);
        // Compared as an exact string, so property order and folder order in the reply both
        // matter.
        Assert.Equal("""{"share":"share-1","user":"scanner","folders":["docs","src"]}""", reply.Content!.ToJsonString());
    }

    [Fact]
    public async Task Workspaces_are_those_the_credentials_open_and_bad_credentials_get_a_failure_reply()
    {
        // Login builds a credentials JSON string; only Password is accepted, so "wrong" takes the
        // refusal path.
        var opened = await Workspaces(JsonNode.Parse(Login(Password))!);
        var refused = await Workspaces(JsonNode.Parse(Login("wrong"))!);

        Assert.Equal(Success, opened.Result);
        Assert.Equal(["team-a", "team-b"], opened.Resources!);
        // A refused login is a Failure rather than an Error, carries the strategy's message and
        // has no resources.
        Assert.Equal((Failure, "Wrong password", null), (refused.Result, refused.ResponseMessage, refused.Resources));
    }

    [Fact]
    public async Task Repository_references_are_searched_and_paged()
    {
        // Pagination(2, n) asks for two per page with pages counted from 1: three matches give two
        // on page 1 and one on page 2. "ReLease" also matches "release/…" and "Release/3.0", so
        // the search ignores case.
        var first = await References("ReLease", new Pagination(2, 1));
        var second = await References("ReLease", new Pagination(2, 2));

        // TotalReferences counts all 3 matches, not only the page's two; the default reference is
        // reported on every page.
        Assert.Equal((Success, "main", 3u), (first.Result, first.DefaultReference, first.TotalReferences));
        Assert.Equal(["release/1.0", "release/2.0"], first.References!);
        Assert.Equal(["Release/3.0"], second.References!);
    }

    [Fact]
    public async Task Unreadable_content_or_credentials_and_an_unknown_account_are_refused()
    {
        // An object missing StorageMessage's required members fails deserialization, and the
        // serializer's message comes back with Error.
        var unreadable = await Content(new JsonObject { ["Id"] = "s1" });
        // A well-formed share whose account the host has no credentials for.
        var unknown = await Content(Share("unknown-account"));
        // A JSON string where an object is expected: credentials that cannot be deserialized give
        // Failure for both workspaces and references.
        var garbled = await Workspaces(JsonValue.Create("not json"));
        var garbledReferences = await References("main", new Pagination(2, 1), JsonValue.Create("not json"));

        // Content problems reply Error, while the credential problems below reply Failure.
        Assert.Equal(Error, unreadable.Result);
        Assert.Contains("missing required properties", unreadable.ResponseMessage);
        Assert.Equal((Error, "Cannot create a service connection without valid credentials. Please provide authentication information."),
            (unknown.Result, unknown.ResponseMessage));
        Assert.Equal((Failure, "Failed to deserialize credentials"), (garbled.Result, garbled.ResponseMessage));
        Assert.Equal((Failure, "Failed to deserialize credentials"), (garbledReferences.Result, garbledReferences.ResponseMessage));
    }

    [Fact]
    public async Task A_served_protocol_without_the_connectors_strategy_gets_an_error_reply()
    {
        // The request goes to DirectFile's route but the share's own type says Git, and the error
        // names Git, so the content strategy is chosen by the storage's protocol.
        var content = await Content(Share(Account, ProtocolType.Git));
        // Sent to DirectFile's workspace route, for which the host has no workspace strategy.
        var workspaces = await _host.Ask<EnumerateStorageResourcesEvent, EnumerateStorageResourcesResponse>(new EnumerateStorageResourcesEvent
        {
            StorageId = "s1", ProtocolType = ProtocolType.DirectFile, VendorType = default, StorageCredentials = JsonNode.Parse(Login(Password))!
        }, ApiExchange, "enumerate_storage_resources_content_DirectFile");

        Assert.Equal((Error, "Could not instantiate keyed service of type IEnumerateStorageContentStrategy for protocol type Git"),
            (content.Result, content.ResponseMessage));
        Assert.Equal((Error, "Could not instantiate keyed service of type IEnumerateWorkspaceStrategy for protocol type DirectFile"),
            (workspaces.Result, workspaces.ResponseMessage));
    }

    [Fact]
    public async Task Only_a_protocol_that_serves_grpc_bundles_answers_the_service_address_and_takes_bundles()
    {
        // Two transmission ids, so the single log line shows which bundle was handled.
        var (notServed, served) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());

        var address = await _host.Ask<GetServiceAddressRpcEvent, GetServiceAddressRpcResponse>(
            new GetServiceAddressRpcEvent { ProtocolType = ProtocolType.Git }, "internal_services", "discover_service_address_Git");
        // Nothing answers DirectFile's address route, so the RPC fails; the 100 ms timeout
        // replaces the longer default patience set by Direct.
        var unbound = await Assert.ThrowsAsync<TimeoutException>(() => _host.Bus.PublishRpc<GetServiceAddressRpcEvent, GetServiceAddressRpcResponse>(
            new GetServiceAddressRpcEvent(), Direct("", "internal_services", "discover_service_address_DirectFile") with { RpcTimeout = TimeSpan.FromMilliseconds(100) }));
        // Bundles are announced on both protocols' notify routes; the log holds only the Git one,
        // so only Git consumes them.
        await Bundle(notServed, ProtocolType.DirectFile);
        await Bundle(served, ProtocolType.Git);
        // Bundle handling runs asynchronously, so the test waits until the host's log has an entry
        // before asserting on it.
        await WaitUntil(() => !_host.Logs.Logged.IsEmpty);

        var dns = _host.Services.GetRequiredService<IDnsResolver>();
        // The expected address is built from the resolver's ServiceAddress and the gRPC HTTP port.
        Assert.Equal((Success, $"http://{dns.ServiceAddress}:{CommonEnvironmentVariables.GrpcHttpPort}"), (address.Result, address.ServiceAddress));
        Assert.Contains("no queue was bound", unbound.Message);
        // Exactly one entry, for the Git transmission: "lab" has no highside pairing, so the
        // bundle is logged and dropped.
        Assert.Equal([$"No highside configuration found for lowside storage 'lab'. Transmission {served} will not be processed."], _host.Logs.Logged);
    }

    /// <summary>A stored share of the given account, as the API side sends it to be listed.</summary>
    private static JsonObject Share(string accountId, ProtocolType protocol = ProtocolType.DirectFile) =>
        JsonSerializer.SerializeToNode(new StorageMessage
        {
            Id = "s1", Name = "share-1", StorageFunctionality = "scan", Source = "/mnt/share-1", AccountId = accountId, GroupId = "group-1",
            StorageType = new StorageType { Name = "share", CategoryType = 0, ProtocolType = (int)protocol, VendorType = 0 }, StorageStatus = new StorageStatus()
        })!.AsObject();

    /// <summary>
    /// Always sent to DirectFile's content route; which strategy runs depends on the protocol
    /// inside the storage JSON.
    /// </summary>
    private Task<EnumerateStorageContentRpcResponse> Content(JsonObject storage) =>
        _host.Ask<EnumerateStorageContentEvent, EnumerateStorageContentRpcResponse>(new EnumerateStorageContentEvent
        {
            StorageId = "s1", ProtocolType = ProtocolType.DirectFile, Content = storage
        }, ApiExchange, "enumerate_storage_content_DirectFile");

    /// <summary>
    /// Always sent to Git's workspace route.
    /// </summary>
    private Task<EnumerateStorageResourcesResponse> Workspaces(JsonNode credentials) =>
        _host.Ask<EnumerateStorageResourcesEvent, EnumerateStorageResourcesResponse>(new EnumerateStorageResourcesEvent
        {
            StorageId = "s1", ProtocolType = ProtocolType.Git, VendorType = default, StorageCredentials = credentials
        }, ApiExchange, "enumerate_storage_resources_content_Git");

    /// <summary>
    /// When no credentials are given, the valid Password login is used.
    /// </summary>
    private Task<EnumerateRepositoryReferenceResponse> References(string search, Pagination pagination, JsonNode? credentials = null) =>
        _host.Ask<EnumerateRepositoryReferencesEvent, EnumerateRepositoryReferenceResponse>(new EnumerateRepositoryReferencesEvent
        {
            StorageId = "s1", RepositoryId = "r1", ProtocolType = ProtocolType.Git, VendorType = default,
            StorageCredentials = credentials ?? JsonNode.Parse(Login(Password))!, Search = search, Pagination = pagination
        }, ApiExchange, "enumerate_repository_references_Git");

    /// <summary>A bundle the other domain announces for the protocol; no highside storage is paired with "lab".</summary>
    private Task Bundle(string transmissionId, ProtocolType protocol) =>
        _host.Bus.Publish(new CrossDomainBundleReceivedEvent
        {
            ProtocolType = protocol, ServiceAddress = "http://127.0.0.1:1", TransmissionId = transmissionId, LowsideStorageName = "lab",
            Credentials = "{}", RepositoryName = "repo", Reference = "main"
        }, Direct("", "internal_services", $"notify_service_{protocol}"));
}
