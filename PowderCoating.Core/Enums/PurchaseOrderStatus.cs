/*
 * Purchase order states, tracking partial and full receipt of goods.
 */
namespace PowderCoating.Core.Enums
{
    public enum PurchaseOrderStatus
    {
        Draft = 0,
        Submitted = 1,
        PartiallyReceived = 2,
        Received = 3,
        Cancelled = 4
    }
}
