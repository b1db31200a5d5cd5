// Stand-in for the maker's mdcs.common package: rows whose creation and update times are stamped on save.
namespace jalridex.mdcs.common;

public interface IAuditable
{
    DateTime? CreatedAt { get; set; }
    DateTime? LastUpdated { get; set; }
}
