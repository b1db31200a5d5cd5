/*
 * Immutable result holding one page of matched strings and the total match count.
 */
namespace Mddso.Common.Helpers;

public sealed record ReferenceSearchResult(List<string> Page, uint Total);
