/*
 * Drives the cross-domain bundle uploader from start to finish inside one process. The host from
 * CrossDomainHost serves framed bundles over the loopback InternalFileTransfer server, and the
 * uploader downloads, verifies, rebuilds and imports them, recording what happens in the shared
 * Transfers object. Each test sets a fresh tenant, pairs a lowside storage name with a highside
 * configuration and sends a bundle-received event. The assertions then read the imported bytes,
 * the captured warnings, the transmission log and the transfer tracker. The class joins the gRPC
 * test collection, so its tests do not run in parallel with others in that collection.
 */
using jalridex.mdcs.common;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Mdss;
using Mddso.Common.Events;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Tests.Grpc;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.CrossDomain;

[Collection(GrpcTestHost.Collection)]
public class CrossDomainTransferTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own recorder, which
    /// is also the logger provider handed to the host.
    /// </summary>
    private readonly Transfers _transfers = new();

    [Fact]
    public async Task A_received_bundle_is_downloaded_checked_rebuilt_imported_and_its_staging_folder_removed()
    {
        TenantProvider.SetCurrentTenant("cross-domain-" + Guid.NewGuid().ToString("N"));
        await using var host = await CrossDomainHost.Start(_transfers);
        var (lowside, storageId) = await Pair(host.Services, valid: true);
        var id = Guid.NewGuid().ToString();

        // The assertions below read the import right away, so they rely on the whole download,
        // rebuild and import having finished once this await returns.
        await Upload(host.Services, id, lowside);

        // The bundle is 2 × 128 KiB + 100 bytes. The bytes match only if the header and hash were
        // stripped from all three frames and the payloads were joined in order.
        Assert.Equal(FramingStrategy.Bundle, _transfers.Imported[id]);
        Assert.False(Directory.Exists(Path.Combine(TestEnvironment.ObjectDataRoot, "reconstructed", id)));
        var log = await host.Services.GetRequiredService<ICrossDomainLogRepository>().GetByTransmissionId(id);
        Assert.Equal((CrossDomainLogStep.Imported, CrossDomainLogStatus.Successful, storageId, "repo", "main", null),
            (log.Step, log.Status, log.StorageId, log.LowsideRepositoryName, log.Reference, log.ExceptionMessage));
        var status = await host.Services.GetRequiredService<ICrossDomainTransferTracker>().GetStatus(id);
        // 262,244 bytes in payloads of 128 KiB gives three chunks: 131,072, 131,072 and 100 bytes.
        // All three are counted as done.
        Assert.Equal((CrossDomainLogStep.Imported, CrossDomainLogStatus.Successful, 3L, 3L, (long)FramingStrategy.Bundle.Length),
            (status!.Step, status.StepStatus, status.ChunksTotal, status.ChunksDone, status.Size));

        // A bundle named after a repository in a group ("group/repo.bundle") is rebuilt in the staging folder all the same.
        var grouped = Guid.NewGuid().ToString();
        await Upload(host.Services, grouped, lowside, repository: "group/repo");
        Assert.Equal(FramingStrategy.Bundle, _transfers.Imported[grouped]);
    }

    [Fact]
    public async Task A_bundle_that_breaks_a_rule_is_logged_and_never_downloaded_or_imported()
    {
        TenantProvider.SetCurrentTenant("cross-domain-" + Guid.NewGuid().ToString("N"));
        await using var host = await CrossDomainHost.Start(_transfers);
        var (paired, _) = await Pair(host.Services, valid: true);
        var (invalid, _) = await Pair(host.Services, valid: false);
        var (unpaired, notValid, disabled) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString());

        // Each call breaks one rule in turn: a transmission id that is not a GUID, a storage with
        // no pairing, a pairing stored with Valid false, and the global switch turned off. Logged
        // is a FIFO queue compared in order, so these calls must stay in the same order as the
        // expected list.
        await Upload(host.Services, "../not-a-guid", paired);
        await Upload(host.Services, unpaired, "unknown storage");
        // This storage was paired with Valid false, yet the expected message is the same one an
        // unknown storage gets.
        await Upload(host.Services, notValid, invalid);
        await EnableGlobal(host.Services, false);
        await Upload(host.Services, disabled, paired);

        Assert.Equal([
            "Rejecting cross-domain bundle: TransmissionId '../not-a-guid' is not a valid GUID.",
            $"No highside configuration found for lowside storage 'unknown storage'. Transmission {unpaired} will not be processed.",
            $"No highside configuration found for lowside storage '{invalid}'. Transmission {notValid} will not be processed.",
            $"Global highside configuration is disabled or missing. Transmission {disabled} will not be processed."
        ], _transfers.Logged);
        // Nothing was served, so each rejection happens before any download request reaches
        // FramingStrategy.
        Assert.Empty(_transfers.Served);
        Assert.Empty(_transfers.Imported);
    }

    [Fact]
    public async Task A_chunk_whose_hash_does_not_match_fails_verification_and_nothing_is_imported()
    {
        TenantProvider.SetCurrentTenant("cross-domain-" + Guid.NewGuid().ToString("N"));
        await using var host = await CrossDomainHost.Start(_transfers);
        var (lowside, _) = await Pair(host.Services, valid: true);
        var id = Guid.NewGuid().ToString();

        // The Tampered reference makes FramingStrategy flip the first byte of frame 1's payload
        // after hashing it, so that frame's stored SHA-256 no longer matches.
        await Upload(host.Services, id, lowside, FramingStrategy.Tampered);

        // The bundle was served exactly once, so the failure comes from chunk verification on the
        // highside, not from the rule checks.
        Assert.Equal([id], _transfers.Served);
        Assert.Empty(_transfers.Imported);
        Assert.False(Directory.Exists(Path.Combine(TestEnvironment.ObjectDataRoot, "reconstructed", id)));
        var log = await host.Services.GetRequiredService<ICrossDomainLogRepository>().GetByTransmissionId(id);
        Assert.Equal((CrossDomainLogStep.Verified, CrossDomainLogStatus.Failed, "Bundle reconstruction failed: Checksum mismatch for chunk 1."),
            (log.Step, log.Status, log.ExceptionMessage));
        // Besides the log entry stopping at Verified with status Failed, a warning or error naming
        // the Failure result is captured.
        Assert.Contains($"File download returned non-success result for transmission {id}: Failure.", _transfers.Logged);
    }

    /// <summary>
    /// Pairs a new lowside storage with a highside one for the current tenant and turns the global
    /// switch on.
    /// </summary>
    private static async Task<(string LowsideName, string StorageId)> Pair(IServiceProvider services, bool valid)
    {
        // The lowside name is new on each call, so a pairing with valid false and a valid one can
        // exist in the same tenant without colliding.
        var (lowside, storageId) = ("lab-" + Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));
        await services.GetRequiredService<IHighsideConfigurationRepository>().Create(new HighsideConfiguration
        {
            Id = Guid.NewGuid().ToString("N"), StorageId = storageId, StorageName = "vault", LowsideStorageName = lowside,
            LowsideProtocolType = (ProtocolType)7, Valid = valid
        }, default);
        // Every pairing switches the global setting on, so a test that needs it off must call
        // EnableGlobal(false) after all its Pair calls.
        await EnableGlobal(services, true);
        return (lowside, storageId);
    }

    private static Task EnableGlobal(IServiceProvider services, bool enabled) =>
        services.GetRequiredService<IAdvancedSettingsRepository>().SetGlobalHighsideConfiguration(
            new GlobalHighsideConfiguration { PushBehaviour = default, Enabled = enabled });

    /// <summary>
    /// Builds the event the uploader receives. ServiceAddress points at the loopback server,
    /// protocol type 7 matches the one Pair stores, and reference "main" or Tampered is what
    /// FramingStrategy reads from the download request.
    /// </summary>
    private static Task Upload(IServiceProvider services, string transmissionId, string lowsideName, string reference = "main",
        string repository = "repo") =>
        services.GetRequiredService<ICrossDomainBundleUploader>().StartUpload(new CrossDomainBundleReceivedEvent
        {
            ProtocolType = (ProtocolType)7,
            ServiceAddress = GrpcTestHost.Address,
            TransmissionId = transmissionId,
            LowsideStorageName = lowsideName,
            Credentials = "{}",
            RepositoryName = repository,
            Reference = reference
        });
}
