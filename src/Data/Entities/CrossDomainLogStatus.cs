/*
 * Four progress states a cross-domain log step can be in.
 */
namespace Mddso.Common.Data.Entities
{
    public enum CrossDomainLogStatus
    {
        Ongoing,
        Failed,
        Successful,
        NotStarted
    }
}
