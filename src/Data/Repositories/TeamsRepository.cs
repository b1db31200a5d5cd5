/*
 * Provides Teams persistence entirely through the generic PostgresObjectRepository base, which
 * receives the context factory; no members are added here.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;
using DbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Data.Repositories;

public class TeamsRepository : PostgresObjectRepository<Teams>, ITeamsRepository
{
    public TeamsRepository(IDbContextFactory<DbContext> contextFactory) : base(contextFactory)
    {
    }
}
