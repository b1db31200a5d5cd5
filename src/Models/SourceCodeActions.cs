/*
 * Immutable record of two flags: whether to keep and whether to soft-delete.
 */
namespace Mddso.Common.Models;

public sealed record SourceCodeActions(bool Keep, bool SoftDelete);
