namespace Mddso.Common.Grpc.Client;

public interface IInternalFileReconstructor
{
    /// <summary>
    /// Writes the checked payloads of the download into outputDirectory under the file info's
    /// name and returns the file's path.
    /// </summary>
    Task<string> ReconstructAsync(InternalFileDownloadStream downloadStream, string transmissionId, string outputDirectory, CancellationToken cancellationToken = default);
}
