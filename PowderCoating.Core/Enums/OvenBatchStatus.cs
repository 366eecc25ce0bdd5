/*
 * Oven batch lifecycle from planned and loading to completed or cancelled.
 */
namespace PowderCoating.Core.Enums
{
    public enum OvenBatchStatus
    {
        Planned = 0,
        Loading = 1,
        InProgress = 2,
        Completed = 3,
        Cancelled = 4
    }
}
