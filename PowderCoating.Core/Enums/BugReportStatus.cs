/*
 * Workflow states of a bug report, ending in completed or cancelled.
 */
namespace PowderCoating.Core.Enums;

public enum BugReportStatus
{
    New = 0,
    InProgress = 1,
    Completed = 2,
    Cancelled = 3
}
