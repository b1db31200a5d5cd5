using mddso.common.grpc;

namespace Mddso.Common.Grpc.Client;

/// <summary>
/// Public because AddTraced may wrap it in a DispatchProxy.
/// </summary>
public interface IInternalFileTransferClient
{
    /// <summary>
    /// Starts a download from the InternalFileTransfer service at serviceAddress (http://host:port)
    /// and returns once the file info has arrived; the chunks follow as the stream is read.
    /// </summary>
    Task<InternalFileDownloadStream> Download(string serviceAddress, FileDownloadRequest request, CancellationToken cancellationToken = default);
}
