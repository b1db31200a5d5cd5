/*
 * Repository of Teams rows; it adds nothing to IObjectRepository.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

public interface ITeamsRepository : IObjectRepository<Teams>
{
}
