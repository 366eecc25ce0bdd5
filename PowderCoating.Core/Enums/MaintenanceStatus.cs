/*
 * Maintenance task states: scheduled, in progress, completed, cancelled or overdue.
 */
namespace PowderCoating.Core.Enums;

public enum MaintenanceStatus
{
    Scheduled = 0,
    InProgress = 1,
    Completed = 2,
    Cancelled = 3,
    Overdue = 4
}
