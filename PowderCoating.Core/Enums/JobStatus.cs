/*
 * Job stages from pending through shop steps to delivery; OnHold and Cancelled sit at 12–13
 * between Completed and ReadyForPickup, so numeric order isn't workflow order.
 */
namespace PowderCoating.Core.Enums
{
    public enum JobStatus
    {
        Pending = 0,
        Quoted = 1,
        Approved = 2,
        InPreparation = 3,
        Sandblasting = 4,
        MaskingTaping = 5,
        Cleaning = 6,
        InOven = 7,
        Coating = 8,
        Curing = 9,
        QualityCheck = 10,
        Completed = 11,
        OnHold = 12,
        Cancelled = 13,
        ReadyForPickup = 14,
        Delivered = 15
    }
}
