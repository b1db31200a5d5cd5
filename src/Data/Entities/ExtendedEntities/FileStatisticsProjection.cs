namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// One row of the per-file statistics stream; every property is a column of that query.
/// </summary>
public sealed class FileStatisticsProjection
{
    public bool HasCoreResult { get; init; }
    public bool IsMalware { get; init; }
    public bool HasSecrets { get; init; }
    public string VulnerabilitiesJson { get; init; } = "[]";
    public int ExtractedFileCount { get; init; }
    public string? ExtractedFilesJson { get; init; }
    public int ProcessingState { get; init; }
}
