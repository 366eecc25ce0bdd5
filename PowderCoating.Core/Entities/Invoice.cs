/*
 * Holds an invoice's header, money totals and payment state for one customer, optionally tied to a
 * job. Its lines, payments, refunds, credit-memo applications and gift-certificate redemptions are
 * child collections. The amount still owed is not stored. BalanceDue is derived from Total and
 * three stored running totals, and any code that adds payments, credit applications or redemptions
 * has to update those totals to match.
 */
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

public class Invoice : BaseEntity
{
    public string InvoiceNumber { get; set; } = string.Empty;
    public int? JobId { get; set; }
    public int CustomerId { get; set; }
    public string? PreparedById { get; set; }
    
    public InvoiceStatus Status { get; set; }
    public DateTime InvoiceDate { get; set; } = DateTime.UtcNow;
    public DateTime? DueDate { get; set; }
    public DateTime? SentDate { get; set; }
    public DateTime? PaidDate { get; set; }
    
    /// <summary>
    /// SubTotal, TaxAmount, DiscountAmount and Total are all stored values, and this class never
    /// recomputes Total from the others.
    /// </summary>
    public decimal SubTotal { get; set; }
    public decimal TaxPercent { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal DiscountAmount { get; set; } = 0;
    public decimal Total { get; set; }
    public decimal AmountPaid { get; set; } = 0;
    /// <summary>
    /// Both default to zero, so until any credit or gift certificate is applied, BalanceDue is
    /// simply Total minus AmountPaid.
    /// </summary>
    public decimal CreditApplied { get; set; } = 0;
    public decimal GiftCertificateRedeemed { get; set; } = 0;
    /// <summary>
    /// Computed on each read. For example, Total 500 with AmountPaid 200, CreditApplied 50 and
    /// GiftCertificateRedeemed 25 gives 225.
    /// </summary>
    public decimal BalanceDue => Total - AmountPaid - CreditApplied - GiftCertificateRedeemed;
    
    // Online payment
    public OnlinePaymentStatus OnlinePaymentStatus { get; set; } = OnlinePaymentStatus.NotApplicable;
    public string? PaymentLinkToken { get; set; }
    /// <summary>
    /// Expiry time for PaymentLinkToken. Both fields are nullable, so an invoice can exist with no
    /// payment link at all.
    /// </summary>
    public DateTime? PaymentLinkExpiresAt { get; set; }
    public string? StripePaymentIntentId { get; set; }
    // Total collected online = AmountPaid portion + processing surcharge
    public decimal OnlineAmountPaid { get; set; } = 0;     // e.g. 200.00
    public decimal OnlineSurchargeCollected { get; set; } = 0; // e.g. 5.80

    public string? Notes { get; set; }
    public string? InternalNotes { get; set; }

    // Terms (Net 30 etc.)
    public string? Terms { get; set; }

    // Customer's own PO number (printed on invoice — customers need this to process payment)
    public string? CustomerPO { get; set; }

    // External system cross-reference (e.g. JobBOSS job number for financial reconciliation)
    public string? ExternalReference { get; set; }

    // Sales tax payable account at the time this invoice was finalized
    public int? SalesTaxAccountId { get; set; }

    // Navigation
    public virtual Job? Job { get; set; }
    public virtual Customer Customer { get; set; } = null!;
    public virtual ApplicationUser? PreparedBy { get; set; }
    public virtual Account? SalesTaxAccount { get; set; }
    
    public virtual ICollection<InvoiceItem> InvoiceItems { get; set; } = new List<InvoiceItem>();
    public virtual ICollection<Payment> Payments { get; set; } = new List<Payment>();
    public virtual ICollection<Refund> Refunds { get; set; } = new List<Refund>();
    public virtual ICollection<CreditMemoApplication> CreditApplications { get; set; } = new List<CreditMemoApplication>();
    public virtual ICollection<GiftCertificateRedemption> GiftCertificateRedemptions { get; set; } = new List<GiftCertificateRedemption>();
}
