/*
 * Lifecycle of a vendor bill from draft through payment or voiding.
 */
namespace PowderCoating.Core.Enums
{
    public enum BillStatus
    {
        Draft = 0,
        Open = 1,
        PartiallyPaid = 2,
        Paid = 3,
        Voided = 4
    }
}
