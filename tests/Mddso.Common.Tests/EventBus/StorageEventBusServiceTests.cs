/*
 * Exercises StorageEventBusService from the connector side of one in-process bus, checking its
 * publishes and subscriptions against routes the tests name literally. Tests cover per-protocol
 * create-storage RPCs, discovery-finished and republished start events, the fanout delete event,
 * service-address routing by protocol or by capability, and polymorphic JSON for re-encryption
 * commands. The throttle test fills a pending-files queue past DiscoveryThrottleFileCount, then
 * checks that the publish waits while the cache flag "ScanId-{id}-Throttled" is set, and that the
 * flag is gone once the backlog drains.
 */
using System.Text.Json;
using Mddso.Common.Classes;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Events.ReEncryption;
using Mddso.Common.Models;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using static Mddso.Common.Tests.EventBus.BusHost;

namespace Mddso.Common.Tests.EventBus;

/// <summary>
/// The connector side of the bus: each test publishes or answers on the literal routing names the other
/// services use, so a renamed queue, exchange or routing key fails here.
/// </summary>
public sealed class StorageEventBusServiceTests : IDisposable
{
    // The library names one protocol; any other number routes by its digits.
    private const ProtocolType OtherProtocol = (ProtocolType)1;

    private readonly BusHost _host = new();
    private IStorageEventBusService Service => _host.Get<IStorageEventBusService>();

    [Fact]
    public async Task Create_storage_rpc_is_answered_by_the_subscription_of_its_protocol_only()
    {
        // Handlers may run on bus threads, so additions are locked.
        var answeredBy = new List<ProtocolType>();
        // One subscription per protocol; each must get only the requests sent on its own route.
        foreach (var protocol in new[] { ProtocolType.DirectFile, OtherProtocol })
        {
            await Service.SubscribeToCreateStorageRpcEvent((request, _) =>
            {
                lock (answeredBy) answeredBy.Add(protocol);
                return Task.FromResult(new CreateStorageRpcResponse { ResponseMessage = request.StorageInformation.Name });
            }, protocol);
        }

        // The handler echoes the storage name, which shows it received the request's payload.
        var response = await CreateStorage("create_storage_DirectFile");
        // The other protocol's queue is served in order: had it got a copy of the first request, it would answer that first.
        await CreateStorage($"create_storage_{OtherProtocol}");

        Assert.Equal("nas-1", response.ResponseMessage);
        // One answer per protocol, in send order; a request copied to both queues would add an
        // extra entry.
        Assert.Equal(new[] { ProtocolType.DirectFile, OtherProtocol }, answeredBy);
    }

    [Fact]
    public async Task Discovered_object_reaches_the_object_discovery_finished_queue_and_leaves_no_throttle_flag()
    {
        // Subscribed before publishing, so the event cannot be missed.
        var received = await _host.Receive<ObjectDiscoveryFinishedEvent>(
            Direct("object_discovery_finished_queue", "storage_discovery_discovery", "object_discovery_finished"));
        var scanId = Guid.NewGuid().ToString();

        await Service.PublishObjectDiscoveryFinishedEvent(DiscoveredObject(scanId));

        Assert.Equal(scanId, (await received).ScanId);
        // No throttling was needed, so no flag is left behind.
        Assert.Null(await _host.Cache.Get<bool?>($"ScanId-{scanId}-Throttled"));
    }

    [Fact]
    public async Task Discovered_object_waits_while_too_many_files_are_pending_with_the_scan_flagged_until_then()
    {
        // One pending message past the limit: the consumer holds the first, the rest wait behind it.
        var release = new TaskCompletionSource();
        // The pending-files route whose backlog decides throttling.
        var pending = Direct("object_ready_for_scan_queue", "pending_files", "ready");
        // The consumer blocks on release, so every message after the first delivery stays queued.
        await _host.Bus.Subscribe<EventBusInternalMessage>(pending, (_, _) => release.Task);
        // With a limit of N, N+2 are sent: one held by the consumer and N+1 queued, one past the
        // limit.
        for (var i = 0; i < CommonEnvironmentVariables.DiscoveryThrottleFileCount + 2; i++)
            await _host.Bus.Publish(new EventBusInternalMessage(), pending);
        var received = await _host.Receive<ObjectDiscoveryFinishedEvent>(
            Direct("object_discovery_finished_queue", "storage_discovery_discovery", "object_discovery_finished"));
        var scanId = Guid.NewGuid().ToString();
        var flag = $"ScanId-{scanId}-Throttled";

        // Not awaited yet, because the publish is expected to wait while the backlog lasts.
        var publishing = Service.PublishObjectDiscoveryFinishedEvent(DiscoveredObject(scanId));
        // Polls every 10 ms, at most 1000 times (about 10 s), until the flag appears.
        for (var tries = 0; await _host.Cache.Get<bool?>(flag) is null; tries++)
        {
            Assert.True(tries < 1000, "The scan was never flagged as throttled.");
            await Task.Delay(10);
        }
        // The event is held back while the scan is throttled.
        Assert.False(received.IsCompleted);
        // Releasing the consumer drains the backlog, which lets the publish finish and clears the
        // flag.
        release.SetResult();
        await publishing;

        Assert.Equal(scanId, (await received).ScanId);
        Assert.Null(await _host.Cache.Get<bool?>(flag));
    }

    [Fact]
    public async Task Discovery_finished_and_republished_start_events_reach_their_queues()
    {
        // Both receivers are bound before anything is published.
        var finished = await _host.Receive<DiscoveryRequestFinishedEvent>(
            Direct("discovery_finished_queue", "storage_discovery_discovery", "discovery_finished"));
        var started = await _host.Receive<StartDiscoveryEvent>(Direct("start_discovery_queue", "discovery", "start_discovery"));

        await Service.PublishDiscoveryRequestFinished(new DiscoveryRequestFinishedEvent
        {
            ScanId = "scan-1", ScanExecutionId = "run-1",
            DiscoveryRequestFinishedInformation = new(DiscoveryRequestFinishedState.DirectoryDiscoveryCompleted, "folder", ["sub"])
        });
        // The republished event must keep its concrete DiscoveryInformation type through
        // serialization.
        await Service.RePublishStartDiscoveryEvent(new StartDiscoveryEvent
        {
            ScanId = "scan-1",
            DiscoveryInformation = new DirectoryDiscoveryInformation("folder/sub", "run-1")
        });

        Assert.Equal(new[] { "sub" }, (await finished).DiscoveryRequestFinishedInformation.SubFolders);
        Assert.IsType<DirectoryDiscoveryInformation>((await started).DiscoveryInformation);
    }

    [Fact]
    public void Smtp_re_encryption_command_keeps_its_type_through_the_base_command_type()
    {
        // Serialized as the base type, so only a type discriminator in the JSON can bring back
        // ReEncryptSmtpEvent.
        var json = JsonSerializer.Serialize<ReEncryptionCommandEvent>(new ReEncryptSmtpEvent { Id = "1", SagaId = "saga-1", NewKey = "key" });

        Assert.IsType<ReEncryptSmtpEvent>(JsonSerializer.Deserialize<ReEncryptionCommandEvent>(json));
    }

    [Fact]
    public async Task Delete_scanned_files_event_arrives_through_the_scan_fanout_exchange()
    {
        var received = new TaskCompletionSource<DeleteScannedFilesEvent>();
        await Service.SubscribeToDeleteScannedFilesEvent((message, _) => Task.FromResult(received.TrySetResult(message)));

        // A fanout exchange ignores the routing key "any", so arrival shows the service bound its
        // queue to scan_fanout.
        await _host.Bus.Publish(new DeleteScannedFilesEvent { ScanId = "scan-9" },
            new EventBusOptions("delete_scanned_file_queue", "scan_fanout", ExchangeType.Fanout, "any", new QueueOptions(false, false, true)));

        Assert.Equal("scan-9", (await received.Task.WaitAsync(TimeSpan.FromSeconds(10))).ScanId);
    }

    [Fact]
    public async Task Service_address_rpc_is_routed_by_protocol_before_capability()
    {
        // Two handlers for the same request kind, one on DirectFile's protocol route and one on
        // the capability route.
        await Service.SubscribeToGetServiceAddressRpc(
            (_, _) => Task.FromResult(new GetServiceAddressRpcResponse { ServiceAddress = "by-protocol" }), ProtocolType.DirectFile);
        await Service.SubscribeToGetServiceAddressRpc(
            (_, _) => Task.FromResult(new GetServiceAddressRpcResponse { ServiceAddress = "by-capability" }), default(ServiceCapability));

        // When both protocol and capability are set, the protocol route wins.
        var both = await Service.PublishGetServiceAddressRpc(new GetServiceAddressRpcEvent
            { ProtocolType = ProtocolType.DirectFile, ServiceCapabilities = default(ServiceCapability) });
        var capabilityOnly = await Service.PublishGetServiceAddressRpc(new GetServiceAddressRpcEvent
            { ServiceCapabilities = default(ServiceCapability) });

        Assert.Equal("by-protocol", both!.ServiceAddress);
        Assert.Equal("by-capability", capabilityOnly!.ServiceAddress);
        // With neither set no route can be chosen, and the publish throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Service.PublishGetServiceAddressRpc(new GetServiceAddressRpcEvent()));
    }

    /// <summary>
    /// The queue name is built from the routing key, matching the literal names under test.
    /// </summary>
    private Task<CreateStorageRpcResponse> CreateStorage(string routingKey) =>
        _host.Bus.PublishRpc<CreateStorageEvent, CreateStorageRpcResponse>(new CreateStorageEvent
        {
            ProtocolType = ProtocolType.DirectFile,
            SameAccountStorages = [],
            StorageInformation = new StorageInformation
            {
                Name = "nas-1", Source = "/mnt/nas", VendorType = default, ProtocolType = ProtocolType.DirectFile,
                StorageFunctionality = "scan", GroupId = "g", WorkflowId = "w", StorageStatus = new StorageStatus()
            }
        }, Direct($"{routingKey}_queue", "storages_specific_storage", routingKey));

    /// <summary>
    /// A minimal event; only ScanId is checked after delivery.
    /// </summary>
    private static ObjectDiscoveryFinishedEvent DiscoveredObject(string scanId) => new()
    {
        ScanId = scanId, ObjectInformation = new(), DownloadObjectInformation = new(), ObjectDiscoveryType = ObjectDiscoveryType.Discovery
    };

    public void Dispose() => _host.Dispose();
}
