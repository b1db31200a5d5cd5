using Mddso.Common.Extensions;

namespace Mddso.Common.Helpers;

public static class MetadataHelper
{
    /// <summary>
    /// Builds an opaque repository id as Base64 of "connection/identifier". For example, "conn" and
    /// "repo" give the Base64 of "conn/repo".
    /// </summary>
    public static string GenerateRepositoryId(string connectionName, string identifier)
    {
        if (string.IsNullOrEmpty(connectionName))
        {
            throw new ArgumentNullException(nameof(connectionName), "Connection name cannot be null or empty!");
        }

        if (string.IsNullOrEmpty(identifier))
        {
            throw new ArgumentNullException(nameof(identifier), "Identifier (repository name or native id) cannot be null or empty!");
        }

        // The slash is the separator that GetRepoNativeId splits on, so a connection name that
        // contains '/' would decode into the wrong native id.
        var fullString = $"{connectionName}/{identifier}";

        return fullString.EncodeToBase64();
    }

    /// <summary>
    /// Reverses GenerateRepositoryId and returns everything after the first slash. A slash inside
    /// the identifier is kept, so "conn/a/b" gives "a/b".
    /// </summary>
    public static string GetRepoNativeId(string repoId)
    {
        if (string.IsNullOrEmpty(repoId))
        {
            throw new ArgumentNullException(nameof(repoId), "Repository id cannot be null or empty!");
        }

        var decodedId = repoId.DecodeFromBase64();
        var indexOfFirstSlash = decodedId.IndexOf('/');

        if (indexOfFirstSlash == -1)
        {
            throw new ArgumentException("Invalid repository id format!", nameof(repoId));
        }

        return decodedId[(indexOfFirstSlash + 1)..]; // Cut everything before the first slash
    }

    /// <summary>
    ///     Creates the URL to the report generated for the given scan id.
    /// </summary>
    /// <param name="productAddress">Properly formatted URL target where the ICAP product is installed.</param>
    /// <param name="scanId">Scan ID assigned by the ICAP product.</param>
    /// <returns>Properly formatted URL target to report created by the ICAP product.</returns>
    public static string GetScanReportUrl(string productAddress, string scanId)
    {
        return productAddress.TrimEnd('/') + "/reports/" + scanId;
    }
}
