/*
 * Six account categories numbered from 1, so the default value 0 names none.
 */
namespace PowderCoating.Core.Enums
{
    public enum AccountType
    {
        Asset = 1,
        Liability = 2,
        Equity = 3,
        Revenue = 4,
        CostOfGoods = 5,
        Expense = 6
    }
}
