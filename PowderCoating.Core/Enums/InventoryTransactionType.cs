/*
 * Kinds of stock movement recorded on InventoryTransaction, including initial stock and usage on
 * jobs.
 */
namespace PowderCoating.Core.Enums
{
    public enum InventoryTransactionType
    {
        Purchase = 0,
        Sale = 1,
        Adjustment = 2,
        Transfer = 3,
        Return = 4,
        Waste = 5,
        Initial = 6,
        JobUsage = 7
    }
}
