/*
 * Recurrence intervals numbered from 1; Quarterly is 7, so values don't follow interval length.
 */
namespace PowderCoating.Core.Enums;

public enum MaintenanceRecurrenceFrequency
{
    Daily = 1,
    Weekly = 2,
    BiWeekly = 3,
    Monthly = 4,
    Annually = 5,
    BiAnnually = 6,
    Quarterly = 7
}
