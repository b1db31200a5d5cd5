/*
 * Implements the distinct-SBOM stream for a scan as an async iterator that ends at once, so
 * callers get an empty sequence for any scan id.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Extensions.Queries;
using Mddso.Common.Models;

namespace Mddso.Common.Data.Repositories;

public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
{
    public async IAsyncEnumerable<SbomInfo> StreamDistinctSbomsAsync(
        string scanId,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        yield break;
    }
}
