/*
 * Processes a received cross-domain bundle event. It validates the transmission id as a GUID and
 * loads the highside configuration for the lowside storage, plus the global configuration. It
 * stops with a log entry if either configuration is missing or the global one is disabled.
 * Otherwise it builds a shared context and a per-transmission staging folder, then sends a
 * download command through MediatR. If the download succeeds, it hands the context to the import
 * strategy while the transfer tracker records the import step. The staging folder is removed in
 * the finally block once it exists.
 */
using Mddso.Common.Classes;
using Mddso.Common.Data.Entities;
using Mddso.Common.Events;
using Mddso.Common.Helpers;
using Mddso.Common.Mediator.CrossDomain.DownloadBundle;
using Mddso.Common.Services.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Central handler for cross-domain bundle workflows.
/// Responsible for coordinating download and import steps.
/// </summary>

internal sealed class CrossDomainBundleHandler : ICrossDomainBundleUploader
{
    private readonly IHighsideConfigService _highsideConfigService;
    private readonly ICrossDomainTransferTracker _transferTracker;
    private readonly ISender _mediatorSender;
    private readonly IBundleImportStrategy _importStrategy;
    private readonly ILogger<CrossDomainBundleHandler> _logger;
    /// <summary>
    /// Subfolder of the staging root that holds one folder per transmission, e.g.
    /// stagingRoot/reconstructed/ followed by the GUID.
    /// </summary>
    private const string ReconstructionSubdirectory = "reconstructed";

    public CrossDomainBundleHandler(
        IHighsideConfigService highsideConfigService,
        ICrossDomainTransferTracker transferTracker,
        ISender sender,
        IBundleImportStrategy importStrategy,
        ILogger<CrossDomainBundleHandler> logger)
    {
        _highsideConfigService = highsideConfigService;
        _transferTracker = transferTracker;
        _mediatorSender = sender;
        _importStrategy = importStrategy;
        _logger = logger;
    }

    public async Task StartUpload(CrossDomainBundleReceivedEvent e, CancellationToken cancellationToken = default)
    {
        // Only a parseable GUID is accepted. Rewriting it with ToString gives the canonical
        // hyphenated form, so the id used in paths and logs carries no characters from the raw
        // input such as braces.
        if (!Guid.TryParse(e.TransmissionId, out var transmissionGuid))
        {
            _logger.LogWarning("Rejecting cross-domain bundle: TransmissionId '{TransmissionId}' is not a valid GUID.", e.TransmissionId);
            return;
        }
        var safeTransmissionId = transmissionGuid.ToString();

        var highsideConfig = await _highsideConfigService.GetHighsideConfigByLowsideStorageName(e.LowsideStorageName, true, cancellationToken);
        if (highsideConfig == null)
        {
            _logger.LogError(
                "No highside configuration found for lowside storage '{LowsideStorageName}'. Transmission {TransmissionId} will not be processed.",
                e.LowsideStorageName,
                safeTransmissionId);
            return;
        }

        var globalConfig = await _highsideConfigService.GetGlobalHighsideConfig(cancellationToken);
        if (globalConfig is null || !globalConfig.Enabled)
        {
            _logger.LogWarning(
                "Global highside configuration is disabled or missing. Transmission {TransmissionId} will not be processed.",
                safeTransmissionId);
            return;
        }

        var context = new CrossDomainBundleContext
        {
            Event = e,
            HighsideConfig = highsideConfig,
            GlobalConfig = globalConfig,
            LogContext = new CrossDomainLogContext
            {
                TransmissionId = safeTransmissionId,
                StorageId = highsideConfig.StorageId,
                StorageName = highsideConfig.StorageName,
                RepositoryName = e.RepositoryName,
                Reference = e.Reference
            },
            OutputDirectory = Path.Combine(
                CommonEnvironmentVariables.GetStagingRoot(),
                ReconstructionSubdirectory,
                safeTransmissionId)
        };

        // Created before the try so the finally block can remove it. CreateDirectory does not fail
        // if the folder already exists, so a repeated transmission id reuses it.
        Directory.CreateDirectory(context.OutputDirectory);

        try
        {
            // 1. Download the bundle.
            try
            {
                var downloadResponse = await _mediatorSender.Send(
                    new BundleDownloadCommandRequest { Context = context },
                    cancellationToken);

                // A non-success result ends processing without any tracker entry, and the finally
                // block still removes the staging folder.
                if (downloadResponse.Result != jalridex.mdcs.common.HandlerResponse.ResultType.Success)
                {
                    _logger.LogError("File download returned non-success result for transmission {TransmissionId}: {Result}.", safeTransmissionId, downloadResponse.Result);
                    return;
                }
            }
            catch (Exception ex) 
            {
                // Every exception from the download, cancellation included, is logged and
                // swallowed here. The caller never sees it, and the import is skipped.
                _logger.LogError(ex, "File download failed for transmission {TransmissionId}.", safeTransmissionId);
                return;
            }

            // 2. Import the bundle.
            try
            {
                // Tracker calls use CancellationToken.None, so the ongoing, success and failure
                // entries are still written after the caller's token is cancelled.
                await _transferTracker.LogOngoing(context.LogContext, CrossDomainLogStep.Imported, CancellationToken.None);

                await _importStrategy.Import(context, cancellationToken);

                await _transferTracker.LogSuccess(context.LogContext, CrossDomainLogStep.Imported, CancellationToken.None);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Cross-domain bundle push failed for transmission {TransmissionId}.", safeTransmissionId);
                // The failure is recorded but not rethrown, so StartUpload completes normally for
                // its caller even when the import fails.
                await _transferTracker.LogFailure(context.LogContext, CrossDomainLogStep.Imported, "Push operation failed", ex, CancellationToken.None);
            }
        }
        finally
        {
            // Deletion is recursive and removes whatever the download or import left in the
            // folder. The Exists check skips a folder that is already gone.
            if (Directory.Exists(context.OutputDirectory))
            {
                Directory.Delete(context.OutputDirectory, recursive: true);
            }
        }
    }
}
