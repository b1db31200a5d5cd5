/*
 * Sort choices for file lists: by result, or newest date first.
 */
namespace Mddso.Common.Data.Repositories;

public enum FileOrderBy
{
    Result,
    DateDesc,
}
