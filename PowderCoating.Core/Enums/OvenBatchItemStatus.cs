/*
 * State of one item within an oven batch, including removal.
 */
namespace PowderCoating.Core.Enums
{
    public enum OvenBatchItemStatus
    {
        Pending = 0,
        InOven = 1,
        Completed = 2,
        Removed = 3
    }
}
