using MediatR;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using Mddso.Common.Data.Entities;
using Mddso.Common.Grpc.Client;
using Mddso.Common.Services.Classes;
using mddso.common.grpc;

namespace Mddso.Common.Mediator.CrossDomain.DownloadBundle;

/// <summary>
/// Fetches the bundle from the lowside's InternalFileTransfer service and rebuilds it in the
/// context's output directory, leaving its path in context.BundlePath for the import.
/// </summary>
public class CrossDomainBundleDownloadCommandHandler : IRequestHandler<BundleDownloadCommandRequest, BundleDownloadCommandResponse>
{
    private readonly IInternalFileTransferClient _transferClient;
    private readonly IInternalFileReconstructor _reconstructor;
    private readonly ICrossDomainTransferTracker _transferTracker;
    private readonly ILogger<CrossDomainBundleDownloadCommandHandler> _logger;

    public CrossDomainBundleDownloadCommandHandler(
        IInternalFileTransferClient transferClient,
        IInternalFileReconstructor reconstructor,
        ICrossDomainTransferTracker transferTracker,
        ILogger<CrossDomainBundleDownloadCommandHandler> logger)
    {
        _transferClient = transferClient;
        _reconstructor = reconstructor;
        _transferTracker = transferTracker;
        _logger = logger;
    }

    public async Task<BundleDownloadCommandResponse> Handle(BundleDownloadCommandRequest request, CancellationToken cancellationToken)
    {
        var context = request.Context;
        var e = context.Event;
        var transmissionId = context.LogContext.TransmissionId;

        InternalFileDownloadStream download;
        try
        {
            download = await _transferClient.Download(e.ServiceAddress, new FileDownloadRequest
            {
                RepositoryBundleDownloadRequest = new RepositoryBundleDownloadRequest
                {
                    ProtocolType = (int)e.ProtocolType,
                    Credentials = e.Credentials,
                    // The event names the repository only by its name.
                    RepositoryId = e.RepositoryName,
                    Reference = e.Reference,
                    Organization = e.Organization ?? string.Empty,
                    TransmissionId = transmissionId
                }
            }, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Bundle download from {ServiceAddress} failed for transmission {TransmissionId}.", e.ServiceAddress, transmissionId);
            // The first step recorded creates the log entry, so it must carry the full context;
            // the reconstructor's later records only name the transmission.
            await _transferTracker.LogFailure(context.LogContext, CrossDomainLogStep.Received, "Bundle download failed", ex, CancellationToken.None);
            return Failure(ex);
        }

        // The live status takes its sizes from the file info; the reconstructor counts chunks into it.
        await _transferTracker.InitializeStatus(transmissionId, new CrossDomainTransferStatus
        {
            Step = CrossDomainLogStep.Received,
            StepStatus = CrossDomainLogStatus.Ongoing,
            ChunkSize = download.FileInfo.ChunkSize,
            Size = download.FileInfo.FileSize,
            ChunksTotal = download.FileInfo.ChunkCount,
            ChunksDone = 0
        }, CancellationToken.None);
        await _transferTracker.LogSuccess(context.LogContext, CrossDomainLogStep.Received, CancellationToken.None);

        try
        {
            // The reconstructor records the Verified step itself, success or failure.
            context.BundlePath = await _reconstructor.ReconstructAsync(download, transmissionId, context.OutputDirectory, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Bundle reconstruction failed for transmission {TransmissionId}.", transmissionId);
            return Failure(ex);
        }

        return new BundleDownloadCommandResponse { Result = HandlerResponse.ResultType.Success };
    }

    private static BundleDownloadCommandResponse Failure(Exception ex) =>
        new() { Result = HandlerResponse.ResultType.Failure, ResponseMessage = ex.Message };
}
