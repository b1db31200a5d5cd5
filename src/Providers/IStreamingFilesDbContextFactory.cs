using Microsoft.EntityFrameworkCore;
using jalridex.mdss.database.common;

namespace Mddso.Common.Providers;

/// <summary>
/// Creates FilesDbContext instances for long streaming reads, built without the retrying execution
/// strategy that the other contexts use.
/// </summary>
public interface IStreamingFilesDbContextFactory : IDbContextFactory<FilesDbContext>;
