/*
 * Bug report priority levels, ordered so higher values mean greater urgency.
 */
namespace PowderCoating.Core.Enums;

public enum BugReportPriority
{
    Low = 0,
    Normal = 1,
    High = 2,
    Critical = 3
}
