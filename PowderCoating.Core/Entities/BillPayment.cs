using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A payment made to a vendor against a bill, drawn from a bank account.
    /// </summary>
    public class BillPayment : BaseEntity
    {
        public string PaymentNumber { get; set; } = string.Empty;
        public int BillId { get; set; }
        public int VendorId { get; set; }
        public int BankAccountId { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal Amount { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public string? CheckNumber { get; set; }
        public string? Memo { get; set; }

        // Navigation properties
        public virtual Bill Bill { get; set; } = null!;
        public virtual Vendor? Vendor { get; set; }
        public virtual Account? BankAccount { get; set; }
    }
}
