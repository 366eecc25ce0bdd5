/*
 * Records money a customer paid in advance, optionally tied to a job or a quote.
 * AppliedToInvoiceId and AppliedDate hold the invoice the deposit was put toward and when. Both
 * start null.
 */
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

public class Deposit : BaseEntity
{
    public string ReceiptNumber { get; set; } = string.Empty;
    public int CustomerId { get; set; }
    public int? JobId { get; set; }
    public int? QuoteId { get; set; }
    public decimal Amount { get; set; }
    public DateTime ReceivedDate { get; set; } = DateTime.UtcNow;
    public PaymentMethod PaymentMethod { get; set; }
    public string? Reference { get; set; }
    public string? Notes { get; set; }
    public string? RecordedById { get; set; }
    public int? AppliedToInvoiceId { get; set; }
    public DateTime? AppliedDate { get; set; }

    public virtual Customer Customer { get; set; } = null!;
    public virtual Job? Job { get; set; }
    public virtual Quote? Quote { get; set; }
    public virtual Invoice? AppliedToInvoice { get; set; }
    public virtual ApplicationUser? RecordedBy { get; set; }
}
