namespace PowderCoating.Core.Enums
{
    /// <summary>
    /// Stored as ints; only Pending should move to Issued or Cancelled.
    /// </summary>
    public enum RefundStatus
    {
        /// <summary>Refund recorded but not yet issued to the customer.</summary>
        Pending = 0,
        /// <summary>Stripe has accepted the refund (online) or staff confirmed cash returned.</summary>
        Issued = 1,
        /// <summary>Refund was cancelled before it was issued.</summary>
        Cancelled = 2
    }
}
