/*
 * Stages a cross-domain transfer log tracks, declared from scanning to import.
 */
namespace Mddso.Common.Data.Entities
{
    public enum CrossDomainLogStep
    {
        Scanning,
        Exporting,
        Sending,
        Received,
        Verified,
        Imported
    }
}
