/*
 * Checks the connector's answers on create, edit, connection test, credential, partition and
 * update RPCs, with the accounts, shares and protocols that StorageHost sets up. Each test gets
 * its own started host through IAsyncLifetime and sends requests shaped as the management side
 * sends them. Each test then compares the reply's Result with its exact message, key or returned
 * JSON fields.
 */
using Mddso.Common.Events.Connections;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Events.Storages.StoragePartition;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using static jalridex.mdss.eventbus.common.RpcResponse.ResultType;
using static Mddso.Common.Tests.Storage.StorageHost;

namespace Mddso.Common.Tests.Storage;

/// <summary>
/// The storage-management side asks a started connector host over the bus, on the routes StorageEventBusService
/// binds for each protocol the host serves.
/// </summary>
public sealed class StorageServiceTests : IAsyncLifetime
{
    /// <summary>
    /// The exact messages the handlers return; any change in their wording breaks these assertions.
    /// </summary>
    private const string Duplicate = "Cannot add storage. A storage configuration with these settings already exists.";
    private const string InvalidConfiguration = "Invalid connection configuration. Please verify your connection settings.";
    private const string AuthenticationFailed = "Authentication failed. Please verify your credentials are correct.";

    private StorageHost _host = null!;

    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test starts and disposes a
    /// host of its own.
    /// </summary>
    public async Task InitializeAsync() => _host = await Start();

    public async Task DisposeAsync() => await _host.DisposeAsync();

    [Fact]
    public async Task Create_storage_returns_the_storage_at_a_new_location_and_refuses_a_taken_one_or_credentials_that_do_not_connect()
    {
        // share-1 is not among the existing storages, so it is created.
        var created = await _host.CreateStorage(Nas("share-1", GoodAccount), [Stored("s2", "share-2")]);
        // share-2 is already taken by s2 and is refused as a duplicate.
        var taken = await _host.CreateStorage(Nas("share-2", GoodAccount), [Stored("s2", "share-2")]);
        // No existing storages, so only the stale credentials can cause this refusal, and it
        // carries PasswordCheck's own message.
        var refused = await _host.CreateStorage(Nas("share-1", StaleAccount), []);

        Assert.Equal(Success, created.Result);
        // The created storage is read back from the reply's "StorageMessage" JSON property.
        Assert.Equal("share-1", created["StorageMessage"].GetProperty("Name").GetString());
        Assert.Equal(GoodAccount, created["StorageMessage"].GetProperty("AccountId").GetString());
        Assert.Equal((Failure, Duplicate), (taken.Result, taken.ResponseMessage));
        Assert.Equal((Failure, "Invalid credentials for /mnt/share-1"), (refused.Result, refused.ResponseMessage));
    }

    [Fact]
    public async Task Edited_storage_keeps_its_id_and_may_keep_its_own_location_but_not_take_another_storages()
    {
        StorageMessage[] existing = [Stored("s1", "share-1"), Stored("s2", "share-2")];

        // Editing s1 to its own share succeeds even though share-1 is in the existing list.
        var kept = await _host.EditStorage("s1", Nas("share-1", GoodAccount), existing);
        var taken = await _host.EditStorage("s1", Nas("share-2", GoodAccount), existing);

        Assert.Equal(Success, kept.Result);
        Assert.Equal("s1", kept["UpdatedStorage"].GetProperty("Id").GetString());
        // Moving s1 onto s2's share fails with the configuration message, not the duplicate
        // message that create uses.
        Assert.Equal((Failure, InvalidConfiguration), (taken.Result, taken.ResponseMessage));
    }

    [Fact]
    public async Task Test_connection_credentials_partition_and_update_other_storages_rpcs_answer_on_their_protocols_routes()
    {
        // This route is on connections_events, and its routing key already ends in "_queue".
        var connected = await _host.Send(new TestConnectionEvent
        {
            ProtocolType = ProtocolType.DirectFile, Credentials = Login(Password), Service = new NewStorage { Source = "/mnt/share-1" }
        }, "connections_events", "test_connection_DirectFile_queue");
        var credentials = await _host.Send(new ValidateCredentialsEvent
        {
            ProtocolType = ProtocolType.DirectFile, VendorType = default, Credentials = "as sent"
        }, "storages_specific_storage", "validate_credentials_request_DirectFile");
        var partition = await _host.Send(new ValidateStoragePartitionEvent
        {
            StorageId = "s1", StoragePartition = "taken", ExistingStoragePartitions = ["taken"], ProtocolType = default
        }, "storages_specific_storage", "validate_storage_partition_DirectFile");
        var update = await _host.Send(new UpdateOtherStoragesEvent
        {
            ProtocolType = ProtocolType.DirectFile, OldStorage = "{}", UpdatedStorage = "{}"
        }, "storages_specific_storage", "update_other_storages_DirectFile");

        Assert.Equal(Success, connected.Result);
        // The credentials are expected back unchanged.
        Assert.Equal((Success, "as sent"), (credentials.Result, credentials["Credentials"].GetString()));
        // The partition is reported valid even though it is already among the existing partitions.
        Assert.Equal((Success, true), (partition.Result, partition["IsValid"].GetBoolean()));
        // The update reply is expected to skip the update and not block it.
        Assert.Equal((Success, true, false), (update.Result, update["ShouldNotPerformUpdate"].GetBoolean(),
            update["ShouldCheckBeforeUpdateBlocked"].GetBoolean()));
    }

    [Fact]
    public async Task Create_storage_for_a_served_protocol_without_a_connection_test_gets_the_handlers_failure_not_an_error()
    {
        // Untestable is served, so its route exists, and the missing connection test comes back as
        // a failure reply instead of an exception.
        var reply = await _host.CreateStorage(Nas("share-1", GoodAccount, Untestable), []);

        Assert.Equal((Failure, "Cannot create storage. The provided credentials are invalid or expired."), (reply.Result, reply.ResponseMessage));
    }

    [Fact]
    public async Task Create_and_edit_refuse_a_missing_account_unreadable_credentials_or_a_failed_connection_test()
    {
        StorageMessage[] existing = [Stored("s1", "share-1")];

        // An account ID of only whitespace counts as missing.
        var noAccount = await _host.CreateStorage(Nas("share-1", " "), []);
        var garbledCreate = await _host.CreateStorage(Nas("share-1", GarbledAccount), []);
        // Edit looks the account up once, without create's retries.
        var unknownEdit = await _host.EditStorage("s1", Nas("share-1", "storage-tests-unknown"), existing);
        var garbledEdit = await _host.EditStorage("s1", Nas("share-1", GarbledAccount), existing);
        var refusedEdit = await _host.EditStorage("s1", Nas("share-1", StaleAccount), existing);

        Assert.Equal((Failure, "Cannot create a connection without a valid account ID. Please ensure your credentials include an account ID."),
            (noAccount.Result, noAccount.ResponseMessage));
        Assert.Equal((Failure, AuthenticationFailed), (garbledCreate.Result, garbledCreate.ResponseMessage));
        Assert.Equal((Failure, "Cannot create a service connection without valid credentials. Please provide authentication information."),
            (unknownEdit.Result, unknownEdit.ResponseMessage));
        Assert.Equal((Failure, AuthenticationFailed), (garbledEdit.Result, garbledEdit.ResponseMessage));
        // A failed connection test on edit gives the configuration message, while create passes on
        // the strategy's own message.
        Assert.Equal((Failure, InvalidConfiguration), (refusedEdit.Result, refusedEdit.ResponseMessage));
    }

    [Fact]
    public async Task Test_connection_refuses_unreadable_credentials_and_passes_on_the_strategys_failure()
    {
        var service = new NewStorage { Source = "/mnt/share-1" };

        var garbled = await _host.Send(new TestConnectionEvent { ProtocolType = ProtocolType.DirectFile, Credentials = "not json", Service = service },
            "connections_events", "test_connection_DirectFile_queue");
        var refused = await _host.Send(new TestConnectionEvent { ProtocolType = ProtocolType.DirectFile, Credentials = Login("wrong"), Service = service },
            "connections_events", "test_connection_DirectFile_queue");

        // Credentials that are not JSON fail before any connection test runs.
        Assert.Equal((Failure, AuthenticationFailed), (garbled.Result, garbled.ResponseMessage));
        // A wrong password reaches PasswordCheck, whose key and message come back unchanged.
        Assert.Equal((Failure, "invalid_credentials", "Invalid credentials for /mnt/share-1"),
            (refused.Result, refused.ResponseKey, refused.ResponseMessage));
    }
}
