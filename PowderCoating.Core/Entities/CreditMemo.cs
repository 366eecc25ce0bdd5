/*
 * Records a credit of a fixed Amount owed to one customer. The credit is drawn down against
 * invoices, and each draw is a CreditMemoApplication in Applications. AmountApplied holds the
 * running total of those draws.
 */
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

public class CreditMemo : BaseEntity
{
    public string MemoNumber { get; set; } = string.Empty;
    public int CustomerId { get; set; }
    public int? OriginalInvoiceId { get; set; }
    public int? ReworkRecordId { get; set; }
    public DateTime IssueDate { get; set; } = DateTime.UtcNow;
    public string Reason { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal AmountApplied { get; set; }
    /// <summary>
    /// Computed on each read from the two stored fields. For example, Amount 100 with AmountApplied
    /// 30 gives 70.
    /// </summary>
    public decimal RemainingBalance => Amount - AmountApplied;
    public DateTime? ExpiryDate { get; set; }
    public string? Notes { get; set; }
    public CreditMemoStatus Status { get; set; }
    public string? IssuedById { get; set; }

    public virtual Customer Customer { get; set; } = null!;
    public virtual Invoice? OriginalInvoice { get; set; }
    public virtual ReworkRecord? ReworkRecord { get; set; }
    public virtual ApplicationUser? IssuedBy { get; set; }
    public virtual ICollection<CreditMemoApplication> Applications { get; set; } = new List<CreditMemoApplication>();
}
