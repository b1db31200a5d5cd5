/*
 * Checks StorageClient over a BusHost, with responders standing in for the storage and account
 * services. AnswerStorageQueries replies by query type: a single storage for GetById, or s1 and s2
 * for EnumerateAll. In the first test an account responder maps only "account-of-s1" to
 * credentials, so the credentials lookup must pass through the storage's AccountId. A Failure
 * reply from the storage responder makes every client method return null, and publishing a message
 * type the common service has no route for throws.
 */
using System.Text.Json;
using Mddso.Common.Events;
using Mddso.Common.Events.Accounts.AccountDbQuery;
using Mddso.Common.Events.Scans.GetScan;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using static Mddso.Common.Tests.EventBus.BusHost;

namespace Mddso.Common.Tests.EventBus;

/// <summary>
/// StorageClient asks the storage service (and, for credentials, the account service) over the type-routed RPC
/// of CommonEventBusService; the responders here stand where those services answer.
/// </summary>
public sealed class StorageClientTests : IDisposable
{
    private readonly BusHost _host = new();
    /// <summary>
    /// Resolved on each use; BusHost registers it as a singleton, so the same client comes back
    /// each time.
    /// </summary>
    private IStorageClient Client => _host.Get<IStorageClient>();

    [Fact]
    public async Task Storages_and_their_credentials_come_from_the_storage_and_account_services()
    {
        await AnswerStorageQueries(RpcResponse.ResultType.Success);
        await _host.Answer<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
            Direct("account_db_query_queue", "accounts", "account_db_query"), request => new AccountDbQueryRpcResponse
            {
                Content = request.Content!.Value.GetProperty("AccountId").GetString() == "account-of-s1"
                    ? JsonSerializer.SerializeToElement(new AccountDto { Credentials = "user:pass" })
                    : null
            });

        var storage = await Client.GetStorageInfo("s1");
        var storages = await Client.GetStoragesInfo();
        // Reaching "user:pass" needs s1's AccountId "account-of-s1", which is the only id the
        // account responder maps to credentials.
        var credentials = await Client.GetStorageCredentials("s1");

        Assert.Equal("account-of-s1", storage!.AccountId);
        Assert.Equal(new[] { "account-of-s1", "account-of-s2" }, storages!.Select(s => s.AccountId));
        Assert.Equal("user:pass", credentials);
    }

    [Fact]
    public async Task A_failure_reply_gives_null()
    {
        // No account responder is bound in this test, and each client call must still end in null
        // after the storage Failure.
        await AnswerStorageQueries(RpcResponse.ResultType.Failure);

        Assert.Null(await Client.GetStorageInfo("s1"));
        Assert.Null(await Client.GetStoragesInfo());
        Assert.Null(await Client.GetStorageCredentials("s1"));
    }

    [Fact]
    public async Task A_message_type_without_a_route_is_refused()
    {
        // GetScanEvent has no route in CommonEventBusService's type-based routing, so the call
        // throws instead of publishing.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => _host.Get<ICommonEventBusService>()
            .PublishRpc<GetScanEvent, GetScanEventRpcResponse>(new GetScanEvent { Filter = new(), QueryToCall = GetScanQueryToCall.GetById }));
    }

    /// <summary>Storage s1 by id (the id read from the request), or s1 and s2 for EnumerateAll.</summary>
    private Task AnswerStorageQueries(RpcResponse.ResultType result) =>
        _host.Answer<StorageDbQueryMessage, StorageDbQueryRpcResponse>(
            Direct("storage_db_query_queue", "storages", "storage_db_query"), request => new StorageDbQueryRpcResponse
            {
                Result = result,
                Content = request.DbQueryType == DbQueryType.GetById ? Storage((string)request.Content["StorageId"]!) : null,
                ListContent = request.DbQueryType == DbQueryType.EnumerateAll ? [Storage("s1"), Storage("s2")] : null
            });

    /// <summary>
    /// Only AccountId is set, since that is the one field the tests read back.
    /// </summary>
    private static System.Text.Json.Nodes.JsonObject Storage(string id) =>
        JsonSerializer.SerializeToNode(new NewStorage { AccountId = $"account-of-{id}" })!.AsObject();

    public void Dispose() => _host.Dispose();
}
