/*
 * Defines a message-only exception and a page of scan composites with statistics plus a count.
 */
using Mddso.Common.Data.Composites;

namespace Mddso.Common.Data.Repositories;

public sealed class ScanAdvancedRepositoryException(string message) : Exception(message);

public sealed record ScanPage(List<ScanCompositeBase.ScanCompositeWithStatistics> Items, int TotalCount);
