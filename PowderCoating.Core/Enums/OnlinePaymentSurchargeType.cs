namespace PowderCoating.Core.Enums
{
    /// <summary>
    /// None is 0, so by default no surcharge is added.
    /// </summary>
    public enum OnlinePaymentSurchargeType
    {
        /// <summary>No surcharge — the subtotal is what the customer is charged.</summary>
        None = 0,

        /// <summary>Surcharge is a percentage of the subtotal.</summary>
        Percent = 1,

        /// <summary>Surcharge is a fixed dollar amount per transaction.</summary>
        Flat = 2
    }
}
