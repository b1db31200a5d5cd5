/*
 * Chooses which scan query to run: by id or by event filter.
 */
namespace Mddso.Common.Events.Scans.GetScan;

public enum GetScanQueryToCall
{
    GetById,
    GetByEventFilter
}
