// Stand-in for the maker's core.infrastructure package: the summary types a flattened scan summary carries (no member is read).
namespace jalridex.mdss.core.infrastructure;

public sealed class OverviewReport;

public sealed class Licenses;
