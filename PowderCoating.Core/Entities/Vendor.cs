/*
 * Holds a supplier's contact, address, tax and payment-term details plus accounts-payable figures:
 * current and opening balances and an optional default expense account. It links to the inventory
 * items, bills, bill payments and expenses tied to the vendor; new vendors start active and not
 * preferred.
 */
using PowderCoating.Core.Interfaces;

namespace PowderCoating.Core.Entities
{
    public class Vendor : BaseEntity
    {
        public string CompanyName { get; set; } = string.Empty;
        public string? ContactName { get; set; }
        public string? Email { get; set; }
        public string? Phone { get; set; }
        public string? Address { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? ZipCode { get; set; }
        /// <summary>
        /// Defaults to USA on new objects, though the property stays nullable.
        /// </summary>
        public string? Country { get; set; } = "USA";
        public string? Website { get; set; }
        public string? AccountNumber { get; set; }
        public string? TaxId { get; set; }
        public string? PaymentTerms { get; set; }
        /// <summary>
        /// Null leaves the limit unset, which differs from a limit of zero.
        /// </summary>
        public decimal? CreditLimit { get; set; }
        public string? Notes { get; set; }
        public bool IsPreferred { get; set; }
        public bool IsActive { get; set; } = true;

        // AP Subledger fields
        public decimal CurrentBalance { get; set; }
        /// <summary>
        /// Starting balance with the optional date it applies from, kept apart from CurrentBalance,
        /// which this class does not recompute.
        /// </summary>
        public decimal OpeningBalance { get; set; }
        public DateTime? OpeningBalanceDate { get; set; }
        public int? DefaultExpenseAccountId { get; set; }  // Default GL expense account for AP transactions
        public virtual Account? DefaultExpenseAccount { get; set; }

        // Navigation properties
        public virtual ICollection<InventoryItem> InventoryItems { get; set; } = new List<InventoryItem>();
        public virtual ICollection<Bill> Bills { get; set; } = new List<Bill>();
        public virtual ICollection<BillPayment> BillPayments { get; set; } = new List<BillPayment>();
        public virtual ICollection<Expense> Expenses { get; set; } = new List<Expense>();
    }
}
