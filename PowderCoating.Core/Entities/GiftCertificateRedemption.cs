/*
 * One use of a gift certificate against one invoice, recording the amount taken, the date and the
 * user. The same rows appear from the invoice side in Invoice.GiftCertificateRedemptions.
 */
namespace PowderCoating.Core.Entities;

public class GiftCertificateRedemption : BaseEntity
{
    public int GiftCertificateId { get; set; }
    public int InvoiceId { get; set; }
    public decimal AmountRedeemed { get; set; }
    public DateTime RedeemedDate { get; set; } = DateTime.UtcNow;
    public string? RedeemedById { get; set; }

    public virtual GiftCertificate GiftCertificate { get; set; } = null!;
    public virtual Invoice Invoice { get; set; } = null!;
    public virtual ApplicationUser? RedeemedBy { get; set; }
}
