namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Temporary files and folders kept per scan until the scan is done with them.
/// </summary>
public interface IResourceTracker
{
    void TrackFile(string scanId, string filePath);
    void TrackFolder(string scanId, string folderPath);
    Task Remove(string scanId, CancellationToken cancellationToken = default);
    Task<int> CleanupLeftovers(CancellationToken cancellationToken = default);
}
