/*
 * Recurrence intervals; Minutely is declared last, so its underlying value is 4.
 */
namespace Mddso.Common.Data.Entities
{
    public enum RecurrencePatternType
    {
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Minutely,
    }
}
