/*
 * Lists account subtypes grouped by numeric range: 1–7 assets, 10–13 liabilities, 20–21 equity,
 * 30–32 revenue, 40 cost of goods sold, 50–63 expenses and 99 other.
 */
namespace PowderCoating.Core.Enums
{
    /// <summary>
    /// Explicit values fix each member's integer, so new members can fill gaps within a range
    /// without shifting existing ones.
    /// </summary>
    public enum AccountSubType
    {
        // Asset Sub-types
        Checking = 1,
        Savings = 2,
        AccountsReceivable = 3,
        Inventory = 4,
        FixedAsset = 5,
        OtherCurrentAsset = 6,
        OtherAsset = 7,

        // Liability Sub-types
        AccountsPayable = 10,
        CreditCard = 11,
        OtherCurrentLiability = 12,
        LongTermLiability = 13,

        // Equity Sub-types
        OwnersEquity = 20,
        RetainedEarnings = 21,

        // Revenue Sub-types
        Sales = 30,
        ServiceRevenue = 31,
        OtherIncome = 32,

        // Cost of Goods Sold Sub-types
        CostOfGoodsSold = 40,

        // Expense Sub-types
        Advertising = 50,
        SuppliesMaterials = 51,
        Equipment = 52,
        Insurance = 53,
        Payroll = 54,
        ProfessionalFees = 55,
        Rent = 56,
        Utilities = 57,
        Vehicle = 58,
        Travel = 59,
        Meals = 60,
        OfficeSupplies = 61,
        Depreciation = 62,
        BankCharges = 63,

        // Other
        Other = 99
    }
}
