/*
 * One line of an invoice, optionally traced back to the job item and catalog item it came from.
 * Quantity, UnitPrice and TotalPrice are all stored independently, so TotalPrice is not derived
 * here. A line flagged IsGiftCertificate carries recipient and expiry details.
 * GeneratedGiftCertificateId points to the certificate created from the line, and that
 * certificate's SourceInvoiceItemId points back to the line.
 */
namespace PowderCoating.Core.Entities;

public class InvoiceItem : BaseEntity
{
    public int InvoiceId { get; set; }
    public int? SourceJobItemId { get; set; }
    public int? CatalogItemId { get; set; }
    
    public string Description { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TotalPrice { get; set; }
    
    public string? ColorName { get; set; }
    public string? Notes { get; set; }
    public int DisplayOrder { get; set; } = 0;

    // GL revenue account for this line item (stored for post-save GL correction)
    public int? RevenueAccountId { get; set; }

    // Gift Certificate reward line
    public bool IsGiftCertificate { get; set; } = false;
    public string? GcRecipientName { get; set; }
    public string? GcRecipientEmail { get; set; }
    public DateTime? GcExpiryDate { get; set; }
    public int? GeneratedGiftCertificateId { get; set; }

    // Navigation
    public virtual Invoice Invoice { get; set; } = null!;
    public virtual JobItem? SourceJobItem { get; set; }
    public virtual CatalogItem? CatalogItem { get; set; }
    public virtual Account? RevenueAccount { get; set; }
    public virtual GiftCertificate? GeneratedGiftCertificate { get; set; }
}
