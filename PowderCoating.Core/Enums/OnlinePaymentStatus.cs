namespace PowderCoating.Core.Enums
{
    /// <summary>
    /// NotApplicable is 0, so a default record offers no online payment.
    /// </summary>
    public enum OnlinePaymentStatus
    {
        NotApplicable = 0,

        /// <summary>Customer has not paid online yet — show the Pay Online buttons.</summary>
        Pending = 1,

        /// <summary>Customer paid some online (deposit) — show Pay Remainder buttons.</summary>
        PartiallyPaid = 2,

        /// <summary>Customer paid in full online — no Pay Online buttons.</summary>
        Paid = 3,

        /// <summary>Online amounts were refunded — treat as Pending on customer page.</summary>
        Refunded = 4
    }
}
