/*
 * Immutable positional record: id, parent id, display name, nested-archive flag.
 */
namespace Mddso.Common.Data.Entities.ExtendedEntities;

public sealed record ArchiveScanResultSummary(string Id, string ParentId, string DisplayName, bool HasNestedArchiveFiles);
