/*
 * Holds one required product address string, settable only at initialization.
 */
namespace Mddso.Common.Models.PDF
{
    public class GetPdfQueryParam
    {
        public required string ProductAddress { get; init; }
    }
}
