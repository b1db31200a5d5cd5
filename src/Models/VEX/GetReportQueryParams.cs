/*
 * Query input carrying one required Reference string, set only at initialization.
 */
namespace Mddso.Common.Models.VEX;

public class GetReportQueryParams
{
    public required string Reference { get; init; }
}
