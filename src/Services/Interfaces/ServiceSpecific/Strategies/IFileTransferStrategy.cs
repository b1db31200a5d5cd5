/*
 * Contract for producing a file transfer for a download request split into chunkSize pieces, plus
 * an extra buffer size.
 */
namespace Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

using mddso.common.grpc;
public interface IFileTransferStrategy
{
	Task<FileTransferResult> GetFileTransfer(FileDownloadRequest request, int chunkSize, CancellationToken cancellationToken);
	int ExtraBufferSize { get; }
}
