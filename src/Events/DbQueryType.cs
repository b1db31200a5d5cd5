/*
 * Lists database query kinds, from single lookups and counts to credential updates.
 */
namespace Mddso.Common.Events;

public enum DbQueryType
{
    GetById,
    EnumerateAll,
    CountAll,
    EnumerateWithFilters,
    GetByClientId,
    GetByName,
    UpdateAccountCredentials
}
