/*
 * Tracks a gift certificate from issue through redemption. OriginalAmount is the face value, and
 * RedeemedAmount is the running total drawn against invoices through Redemptions. The certificate
 * can be bought by one customer for another, and SourceInvoiceItemId can tie it to the invoice
 * line that generated it.
 */
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

public class GiftCertificate : BaseEntity
{
    public string CertificateCode { get; set; } = string.Empty;
    public decimal OriginalAmount { get; set; }
    public decimal RedeemedAmount { get; set; } = 0;
    /// <summary>
    /// Computed on each read. For example, a face value of 50 with 20 redeemed leaves 30.
    /// </summary>
    public decimal RemainingBalance => OriginalAmount - RedeemedAmount;
    public int? RecipientCustomerId { get; set; }
    public string? RecipientName { get; set; }
    public string? RecipientEmail { get; set; }
    public GiftCertificateIssuedReason IssuedReason { get; set; }
    /// <summary>
    /// Stored separately from OriginalAmount, so the price paid for a certificate can differ from
    /// its face value.
    /// </summary>
    public decimal? PurchasePrice { get; set; }
    public int? PurchasingCustomerId { get; set; }
    public GiftCertificateStatus Status { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string? Notes { get; set; }
    public string? IssuedById { get; set; }
    public DateTime IssueDate { get; set; } = DateTime.UtcNow;
    public int? SourceInvoiceItemId { get; set; }

    public virtual Customer? RecipientCustomer { get; set; }
    public virtual Customer? PurchasingCustomer { get; set; }
    public virtual ApplicationUser? IssuedBy { get; set; }
    public virtual ICollection<GiftCertificateRedemption> Redemptions { get; set; } = new List<GiftCertificateRedemption>();
}
