using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Represents a payment against an invoice.
/// </summary>
public class Payment : BaseEntity
{
    /// <summary>
    /// FK to the invoice this payment is applied to
    /// </summary>
    public int InvoiceId { get; set; }

    /// <summary>
    /// Amount of this payment
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// When the payment was received
    /// </summary>
    public DateTime PaymentDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// How the payment was made
    /// </summary>
    public PaymentMethod PaymentMethod { get; set; }

    /// <summary>
    /// Check number, card last-4, or bank reference number
    /// </summary>
    public string? Reference { get; set; }

    /// <summary>
    /// Free-form notes on the payment.
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// FK to the ApplicationUser who recorded this payment (the logged-in user)
    /// </summary>
    public string? RecordedById { get; set; }

    /// <summary>
    /// The account the payment landed in (e.g. the "Undeposited Funds" holding account,
    /// or the bank account it was deposited into).
    /// </summary>
    public int? DepositAccountId { get; set; }

    // Navigation properties
    public virtual Invoice Invoice { get; set; } = null!;
    /// <summary>
    /// Navigation for RecordedById; the user who keyed in the payment, not the payer.
    /// </summary>
    public virtual ApplicationUser? RecordedBy { get; set; }
    /// <summary>
    /// Null when the payment hasn't been placed in an account.
    /// </summary>
    public virtual Account? DepositAccount { get; set; }
}
