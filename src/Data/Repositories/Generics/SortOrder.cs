/*
 * Defines the two sort directions, ascending and descending; ASC is the default zero value.
 */
namespace Mddso.Common.Data.Repositories.Generics;

public enum SortOrder
{
    ASC,
    DESC
}
