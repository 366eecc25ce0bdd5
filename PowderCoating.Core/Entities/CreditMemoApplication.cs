/*
 * One draw of a credit memo against one invoice. It links a CreditMemo to an Invoice by id and
 * records the amount applied, when it was applied and by which user.
 */
namespace PowderCoating.Core.Entities;

public class CreditMemoApplication : BaseEntity
{
    public int CreditMemoId { get; set; }
    public int InvoiceId { get; set; }
    public decimal AmountApplied { get; set; }
    public DateTime AppliedDate { get; set; } = DateTime.UtcNow;
    public string? AppliedById { get; set; }

    public virtual CreditMemo CreditMemo { get; set; } = null!;
    public virtual Invoice Invoice { get; set; } = null!;
    public virtual ApplicationUser? AppliedBy { get; set; }
}
