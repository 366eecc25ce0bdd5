/*
 * Quote lifecycle from draft to approved, rejected, expired or converted.
 */
namespace PowderCoating.Core.Enums
{
    public enum QuoteStatus
    {
        Draft = 0,
        Pending = 1,
        Sent = 2,
        Approved = 3,
        Rejected = 4,
        Expired = 5,
        Converted = 6
    }
}
