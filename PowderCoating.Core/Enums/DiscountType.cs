/*
 * Discount kinds: none, a percentage, or a fixed amount.
 */
namespace PowderCoating.Core.Enums;

public enum DiscountType
{
    None = 0,
    Percentage = 1,
    FixedAmount = 2
}
