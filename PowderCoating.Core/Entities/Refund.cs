using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Records a refund paid back to the customer on an invoice. Either tied to a
/// specific prior <see cref="Payment"/> (typical refund-to-original-method flow)
/// or standalone (e.g. goodwill refund with no payment record on file).
/// </summary>
public class Refund : BaseEntity
{
    /// <summary>FK to the invoice this refund was issued against.</summary>
    public int InvoiceId { get; set; }

    /// <summary>FK to the original payment, when the refund is tied to one.</summary>
    public int? PaymentId { get; set; }

    /// <summary>Refund amount. Always positive.</summary>
    public decimal Amount { get; set; }

    /// <summary>Defaults to the original payment's method, but the issuer can override.</summary>
    public PaymentMethod RefundMethod { get; set; }

    /// <summary>Card-processor refund ID, check number, or other traceable reference.</summary>
    public string? Reference { get; set; }

    /// <summary>Why the refund was issued.</summary>
    public string Reason { get; set; } = string.Empty;

    /// <summary>
    /// Free-form notes, separate from the required Reason.
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>Pending until the money actually moves, then Issued.</summary>
    public RefundStatus Status { get; set; }

    /// <summary>
    /// Defaults to creation time in UTC; IssuedDate records when the money actually moved.
    /// </summary>
    public DateTime RefundDate { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Set when Status becomes Issued; null while the refund is Pending.
    /// </summary>
    public DateTime? IssuedDate { get; set; }

    /// <summary>FK to the ApplicationUser who issued the refund.</summary>
    public string? IssuedById { get; set; }

    /// <summary>
    /// Credit memo tied to this refund, if any.
    /// </summary>
    public int? CreditMemoId { get; set; }

    // Navigation properties
    public virtual Invoice Invoice { get; set; } = null!;
    /// <summary>
    /// Null for standalone refunds that aren't tied to a payment.
    /// </summary>
    public virtual Payment? Payment { get; set; }
    /// <summary>
    /// Navigation for IssuedById.
    /// </summary>
    public virtual ApplicationUser? IssuedBy { get; set; }
    /// <summary>
    /// Navigation for CreditMemoId; null when no credit memo is linked.
    /// </summary>
    public virtual CreditMemo? CreditMemo { get; set; }
}
