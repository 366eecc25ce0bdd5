using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A chart-of-accounts entry of a company, optionally nested under a parent account.
    /// </summary>
    public class Account : BaseEntity
    {
        public string AccountNumber { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public AccountType AccountType { get; set; }
        public AccountSubType AccountSubType { get; set; }
        public string? Description { get; set; }
        public bool IsActive { get; set; } = true;
        /// <summary>
        /// System accounts are created by the platform (e.g. the default chart of accounts).
        /// </summary>
        public bool IsSystem { get; set; }

        // Balances
        public decimal CurrentBalance { get; set; }
        /// <summary>
        /// The balance carried in when the account was set up; OpeningBalanceDate records when that
        /// figure applied.
        /// </summary>
        public decimal OpeningBalance { get; set; }
        public DateTime? OpeningBalanceDate { get; set; }

        // Hierarchy
        public int? ParentAccountId { get; set; }
        public virtual Account? ParentAccount { get; set; }
        public virtual ICollection<Account> SubAccounts { get; set; } = new List<Account>();

        // Navigation properties
        public virtual ICollection<Bill> Bills { get; set; } = new List<Bill>();
        public virtual ICollection<BillLineItem> BillLineItems { get; set; } = new List<BillLineItem>();
        public virtual ICollection<BillPayment> BillPayments { get; set; } = new List<BillPayment>();
        public virtual ICollection<Expense> Expenses { get; set; } = new List<Expense>();
        public virtual ICollection<Expense> ExpensePaymentAccounts { get; set; } = new List<Expense>();
    }
}
