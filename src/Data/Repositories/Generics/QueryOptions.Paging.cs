namespace Mddso.Common.Data.Repositories.Generics;

public partial record QueryOptions
{
    /// <summary>
    /// Paged only when both Page and PageSize are set, as PaginateObjects reads them.
    /// </summary>
    public bool IsPaged => Page.HasValue && PageSize.HasValue;
}
