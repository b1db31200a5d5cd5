/// <summary>
/// Used as an input parameter in methods that apply pagination on repositories
/// </summary>
namespace Mddso.Common.Models.Pagination;

/// <summary>
/// Groups a requested item count and prioritized repositories with an optional Pagination and
/// cursor; ConnectionName defaults to an empty string.
/// </summary>
public class PaginationProps
{
    public required ushort NumberOfRequestedItems { get; init; }
    public required List<PrioritizedRepositories> PrioritizedRepositories { get; init; }
    public Pagination? Pagination { get; init; }
    public string? Cursor { get; init; }
    public string ConnectionName { get; init; } = string.Empty;
}

public sealed class PrioritizedRepositories
{
    public required string RepositoryId { get; init; }
    public string? RepositoryName { get; init; }
    /// <summary>
    /// The only settable member here, so it can change after the entry is created.
    /// </summary>
    public required bool WasShown { get; set; }

}

public sealed class RepositoriesToValidate<T>
{
    public required T Repository { get; init; }
    public required string Id { get; init; }
}

/// <summary>
/// Pairs a list of repositories of type T with a prioritized repository list.
/// </summary>
public sealed class ValidationResult<T>
{
    public required List<T> Repositories { get; init; }
    public required List<PrioritizedRepositories> PrioritizedRepositories { get; init; }
}
