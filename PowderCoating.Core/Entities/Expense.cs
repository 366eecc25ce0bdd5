using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A quick-spend expense paid directly (not through AP), posted to an expense account and paid
    /// from a payment account.
    /// </summary>
    public class Expense : BaseEntity
    {
        public string ExpenseNumber { get; set; } = string.Empty;
        public DateTime Date { get; set; }
        public int? VendorId { get; set; }
        public int ExpenseAccountId { get; set; }
        public int PaymentAccountId { get; set; }
        public int? JobId { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public decimal Amount { get; set; }
        public string? Memo { get; set; }

        // Navigation properties
        public virtual Vendor? Vendor { get; set; }
        public virtual Account? ExpenseAccount { get; set; }
        public virtual Account? PaymentAccount { get; set; }
    }
}
