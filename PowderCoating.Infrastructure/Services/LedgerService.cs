/*
 * Builds a ledger for one account over a date range by reading postings directly from the
 * operational tables instead of a journal. These sources are customer payments, expenses, bill
 * payments, invoice items, invoice tax, bill line items, and, for receivable and payable accounts,
 * whole invoices, bills and payments. GetAccountLedgerAsync runs one query per source and maps
 * each row to a LedgerEntryDto on its debit or credit side. It then sorts the entries and walks
 * them to assign running balances. The walk starts from ComputePriorBalanceAsync, which repeats
 * the same source filters as sums over everything dated before the period, so the two methods must
 * change together. IsNormalDebitBalance picks the sign convention both use.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.DTOs.Accounting;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Enums;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services
{
    /// <summary>
    /// Holds only the injected context and logger, so every ledger request queries the database
    /// afresh and nothing is cached between calls.
    /// </summary>
    public class LedgerService : ILedgerService
    {
        /// <summary>
        /// Every query in both the ledger and the prior-balance calculation reads through this one
        /// context.
        /// </summary>
        private readonly ApplicationDbContext _context;
        private readonly ILogger<LedgerService> _logger;

        public LedgerService(ApplicationDbContext context, ILogger<LedgerService> logger)
        {
            _context = context;
            _logger = logger;
        }

        /// <summary>
        /// Returns null when no account has this id. Otherwise it covers whole days: the time parts
        /// of from and to are dropped. Every source section below runs for every account and keeps
        /// only rows whose own account column matches, so one account can collect entries from
        /// several sections.
        /// </summary>
        public async Task<AccountLedgerDto?> GetAccountLedgerAsync(int accountId, DateTime from, DateTime to)
        {
            var account = await _context.Accounts.FirstOrDefaultAsync(a => a.Id == accountId);
            if (account == null)
                return null;

            var fromDate = from.Date;
            // Example: a to of 15:00 on the 31st becomes one tick before midnight ending the 31st,
            // so `<= toDate` keeps everything timed during that last day but nothing at midnight
            // of the next day.
            var toDate = to.Date.AddDays(1).AddTicks(-1);

            var entries = new List<LedgerEntryDto>();

            // ---------------------------------------------------------------
            // Bank account (asset) — every cash movement hitting this account
            // ---------------------------------------------------------------
            // 1) Customer payments deposited here
            var customerPayments = await _context.Payments
                .Include(p => p.Invoice)
                .Where(p => p.DepositAccountId == accountId
                    && p.PaymentDate >= fromDate
                    && p.PaymentDate <= toDate)
                .ToListAsync();

            // A deposit into the account is a debit. The reference falls back to PMT-{Id} when no
            // invoice is loaded, and the description falls back to the payment's Reference when
            // Notes is null.
            foreach (var p in customerPayments)
            {
                entries.Add(new LedgerEntryDto
                {
                    Date = p.PaymentDate,
                    Reference = p.Invoice?.InvoiceNumber ?? $"PMT-{p.Id}",
                    Source = "Customer Payment",
                    Description = p.Notes ?? p.Reference,
                    Debit = p.Amount,
                    Credit = 0,
                    LinkController = "Invoices",
                    LinkId = p.InvoiceId,
                });
            }

            // 2) Expenses paid from this account
            var expenses = await _context.Expenses
                .Include(e => e.Vendor)
                .Where(e => e.PaymentAccountId == accountId
                    && e.Date >= fromDate
                    && e.Date <= toDate)
                .ToListAsync();

            // An expense paid from this account is a credit here. The same expense is debited in
            // the expense-account section to whatever account its ExpenseAccountId names, so each
            // expense forms the two sides of one posting.
            foreach (var e in expenses)
            {
                entries.Add(new LedgerEntryDto
                {
                    Date = e.Date,
                    Reference = e.ExpenseNumber,
                    Source = "Expense",
                    Description = e.Memo ?? e.Vendor?.CompanyName,
                    Debit = 0,
                    Credit = e.Amount,
                    LinkController = "Expenses",
                    LinkId = e.Id,
                });
            }

            // 3) Bill payments (vendor payments) from this account
            var billPayments = await _context.BillPayments
                .Include(bp => bp.Bill)
                .Where(bp => bp.BankAccountId == accountId
                    && bp.PaymentDate >= fromDate
                    && bp.PaymentDate <= toDate)
                .ToListAsync();

            // Credit side of a vendor payment out of the bank. The matching debit appears in the
            // payable section against the bill's APAccountId.
            foreach (var bp in billPayments)
            {
                entries.Add(new LedgerEntryDto
                {
                    Date = bp.PaymentDate,
                    Reference = bp.PaymentNumber,
                    Source = "Bill Payment",
                    Description = bp.Memo ?? bp.Bill?.BillNumber,
                    Debit = 0,
                    Credit = bp.Amount,
                    LinkController = "Bills",
                    LinkId = bp.BillId,
                });
            }

            // ---------------------------------------------------------------
            // Revenue account — invoice line items credit this revenue account
            // ---------------------------------------------------------------
            var revenueLines = await _context.InvoiceItems
                .Include(ii => ii.Invoice)
                .Where(ii => ii.RevenueAccountId == accountId
                    && ii.Invoice.Status != InvoiceStatus.Draft       // skip drafts
                    && ii.Invoice.Status != InvoiceStatus.Voided   // skip cancelled
                    && ii.Invoice.InvoiceDate >= fromDate
                    && ii.Invoice.InvoiceDate <= toDate)
                .ToListAsync();

            // Each invoice item is credited at its TotalPrice and dated by the parent invoice's
            // InvoiceDate, since items carry no date of their own here.
            foreach (var ii in revenueLines)
            {
                entries.Add(new LedgerEntryDto
                {
                    Date = ii.Invoice.InvoiceDate,
                    Reference = ii.Invoice.InvoiceNumber,
                    Source = "Invoice",
                    Description = ii.Description,
                    Debit = 0,
                    Credit = ii.TotalPrice,
                    LinkController = "Invoices",
                    LinkId = ii.InvoiceId,
                });
            }

            // ---------------------------------------------------------------
            // GST/HST Payable — sales tax collected on customer invoices
            // ---------------------------------------------------------------
            var taxInvoices = await _context.Invoices
                .Where(i => i.SalesTaxAccountId == accountId
                    && i.TaxAmount > 0
                    && i.Status != InvoiceStatus.Draft      // not draft
                    && i.Status != InvoiceStatus.Voided  // not cancelled
                    && i.InvoiceDate >= fromDate
                    && i.InvoiceDate <= toDate)
                .ToListAsync();

            // One entry per invoice for its whole TaxAmount, not per item. Invoices with zero or
            // negative tax are left out by the query.
            foreach (var inv in taxInvoices)
            {
                entries.Add(new LedgerEntryDto
                {
                    Date = inv.InvoiceDate,
                    Reference = inv.InvoiceNumber,
                    Source = "Sales Tax",
                    Description = $"Tax on {inv.InvoiceNumber}",
                    Debit = 0,
                    Credit = inv.TaxAmount,
                    LinkController = "Invoices",
                    LinkId = inv.Id,
                });
            }

            // ---------------------------------------------------------------
            // Expense account — debit by each expense charged to it
            // ---------------------------------------------------------------
            var expenseLines = await _context.Expenses
                .Include(e => e.Vendor)
                .Where(e => e.ExpenseAccountId == accountId
                    && e.Date >= fromDate
                    && e.Date <= toDate)
                .ToListAsync();

            // Debit side of the expenses credited to their payment accounts above. Unlike the bill
            // and invoice sections, expenses have no status filter here or in the prior-balance
            // sums.
            foreach (var e in expenseLines)
            {
                entries.Add(new LedgerEntryDto
                {
                    Date = e.Date,
                    Reference = e.ExpenseNumber,
                    Source = "Expense",
                    Description = e.Memo ?? e.Vendor?.CompanyName,
                    Debit = e.Amount,
                    Credit = 0,
                    LinkController = "Expenses",
                    LinkId = e.Id,
                });
            }

            // Bill line items charging this account (debit to non-bank expense accounts)
            var billLines = await _context.BillLineItems
                .Include(bli => bli.Bill)
                .Where(bli => bli.AccountId == accountId
                    && bli.Bill.Status != BillStatus.Draft
                    && bli.Bill.Status != BillStatus.Voided
                    && bli.Bill.BillDate >= fromDate
                    && bli.Bill.BillDate <= toDate)
                .ToListAsync();

            // Each bill line item is debited at its own Amount and dated by the bill's BillDate.
            // Draft and voided bills are excluded, matching the prior-balance query.
            foreach (var bli in billLines)
            {
                entries.Add(new LedgerEntryDto
                {
                    Date = bli.Bill.BillDate,
                    Reference = bli.Bill.BillNumber,
                    Source = "Bill",
                    Description = bli.Description,
                    Debit = bli.Amount,
                    Credit = 0,
                    LinkController = "Bills",
                    LinkId = bli.BillId,
                });
            }

            // Receivable: invoices add to balance (debit); payments reduce (credit)
            if (account.AccountSubType == AccountSubType.AccountsReceivable)
            {
                // Invoice charges (debit)
                var invoices = await _context.Invoices
                    .Include(i => i.Customer)
                    .Where(i => i.Status != InvoiceStatus.Draft
                        && i.Status != InvoiceStatus.Voided
                        && i.InvoiceDate >= fromDate
                        && i.InvoiceDate <= toDate)
                    .ToListAsync();

                // The invoice query here has no account-id filter, so every non-draft, non-voided
                // invoice in the range is debited at its Total. The name uses CompanyName for
                // commercial customers, otherwise first and last names. With no customer loaded,
                // the interpolation gives a single space that Trim turns into an empty string.
                foreach (var inv in invoices)
                {
                    var custName = inv.Customer?.IsCommercial == true
                        ? inv.Customer.CompanyName
                        : $"{inv.Customer?.ContactFirstName} {inv.Customer?.ContactLastName}".Trim();
                    entries.Add(new LedgerEntryDto
                    {
                        Date = inv.InvoiceDate,
                        Reference = inv.InvoiceNumber,
                        Source = "Invoice",
                        Description = custName,
                        Debit = inv.Total,
                        Credit = 0,
                        LinkController = "Invoices",
                        LinkId = inv.Id,
                    });
                }

                // Customer payments (credit, reducing AR)
                var arPayments = await _context.Payments
                    .Include(p => p.Invoice)
                    .Where(p => p.PaymentDate >= fromDate
                        && p.PaymentDate <= toDate)
                    .ToListAsync();

                // Likewise no account filter: every payment in the range is credited, whichever
                // account it was deposited to. With no invoice, the description ends with the bare
                // dash.
                foreach (var p in arPayments)
                {
                    entries.Add(new LedgerEntryDto
                    {
                        Date = p.PaymentDate,
                        Reference = p.Invoice?.InvoiceNumber ?? $"PMT-{p.Id}",
                        Source = "Invoice Payment",
                        Description = $"Payment — {p.Invoice?.InvoiceNumber}",
                        Debit = 0,
                        Credit = p.Amount,
                        LinkController = "Invoices",
                        LinkId = p.InvoiceId,
                    });
                }
            }

            // Payable: bills add to balance (credit); bill payments reduce (debit)
            if (account.AccountSubType == AccountSubType.AccountsPayable)
            {
                // Bill charges (credit)
                var bills = await _context.Bills
                    .Include(b => b.Vendor)
                    .Where(b => b.APAccountId == accountId
                        && b.Status != BillStatus.Draft
                        && b.Status != BillStatus.Voided
                        && b.BillDate >= fromDate
                        && b.BillDate <= toDate)
                    .ToListAsync();

                // Bills are restricted to this payable account through APAccountId and credited at
                // their Total. The description prefers the vendor name over the memo, the reverse
                // of the expense sections.
                foreach (var b in bills)
                {
                    entries.Add(new LedgerEntryDto
                    {
                        Date = b.BillDate,
                        Reference = b.BillNumber,
                        Source = "Bill",
                        Description = b.Vendor?.CompanyName ?? b.Memo,
                        Debit = 0,
                        Credit = b.Total,
                        LinkController = "Bills",
                        LinkId = b.Id,
                    });
                }

                // Vendor payments (debit, reducing AP)
                var apPayments = await _context.BillPayments
                    .Include(bp => bp.Bill)
                    .Where(bp => bp.Bill.APAccountId == accountId
                        && bp.PaymentDate >= fromDate
                        && bp.PaymentDate <= toDate)
                    .ToListAsync();

                // Payments are tied to this account only through their bill's APAccountId. The
                // Include loads the bill so the BillNumber fallback in the description has data.
                foreach (var bp in apPayments)
                {
                    entries.Add(new LedgerEntryDto
                    {
                        Date = bp.PaymentDate,
                        Reference = bp.PaymentNumber,
                        Source = "Bill Payment",
                        Description = bp.Memo ?? bp.Bill?.BillNumber,
                        Debit = bp.Amount,
                        Credit = 0,
                        LinkController = "Bills",
                        LinkId = bp.BillId,
                    });
                }
            }

            // Sort oldest first so the running balance accumulates chronologically
            entries = entries
                .OrderBy(e => e.Date)
                .ThenBy(e => e.Reference)
                .ToList();

            // Compute running balance — sign convention follows standard
            // accountant conventions so the displayed number always reads
            // naturally for the account type.
            bool normalDebit = IsNormalDebitBalance(account.AccountSubType);

            // fromDate is the cutoff, so anything dated at or after midnight of from belongs to
            // the period rather than the opening balance. to.Date is passed separately only to
            // decide whether Account.OpeningBalance is counted.
            var openingBalance = await ComputePriorBalanceAsync(account, fromDate, to.Date, normalDebit);
            decimal running = openingBalance;

            foreach (var e in entries)
            {
                // Example: a debit-normal bank account opening at 100, then a 50 deposit and a 30
                // expense, runs 150 then 120. A credit-normal payable opening at 0, then a 200
                // bill and an 80 payment, runs 200 then 120.
                if (normalDebit)
                    running += e.Debit - e.Credit;
                else
                    running += e.Credit - e.Debit;
                // Each entry shows the balance after itself. Entries with equal date and reference
                // keep their insertion order, because LINQ OrderBy is stable, so the source
                // sections decide their relative order.
                e.RunningBalance = running;
            }

            // PeriodDebits and PeriodCredits are raw sums regardless of normal side.
            // ClosingBalance is the last running value, which equals the opening balance when
            // there are no entries. To is reported as the date only, not the end-of-day toDate.
            return new AccountLedgerDto
            {
                Id = account.Id,
                AccountNumber = account.AccountNumber,
                Name = account.Name,
                AccountType = account.AccountType,
                AccountSubType = account.AccountSubType,
                From = fromDate,
                To = to.Date,
                OpeningBalance = openingBalance,
                PeriodDebits = entries.Sum(e => e.Debit),
                PeriodCredits = entries.Sum(e => e.Credit),
                ClosingBalance = running,
                Entries = entries,
            };
        }

        /// <summary>
        /// Depends on the numeric order of AccountSubType members, and arms are tried top to
        /// bottom. Subtypes inside the asset range, CostOfGoodsSold, or at or above Advertising are
        /// debit-normal; every other value is credit-normal. Inserting or reordering enum members
        /// shifts which subtypes each range covers.
        /// </summary>
        private static bool IsNormalDebitBalance(AccountSubType subType)
        {
            return subType switch
            {
                var st when st >= AccountSubType.Checking && st <= AccountSubType.OtherAsset => true, // Assets (1-7)
                AccountSubType.CostOfGoodsSold => true,
                var st when st >= AccountSubType.Advertising => true, // Expenses (50+)
                _ => false
            };
        }

        /// <summary>
        /// Computes the account's balance as of the day BEFORE
        /// <paramref name="beforeDate"/>. This includes:
        ///   - Account.OpeningBalance, unless it is dated after the period end
        ///   - All postings that hit this account prior to the period start
        ///     (cash, revenue, sales tax, expenses, bill lines), plus the
        ///     AR/AP roll-ups for receivable and payable accounts.
        /// </summary>
        private async Task<decimal> ComputePriorBalanceAsync(
            Core.Entities.Account account, DateTime beforeDate, DateTime periodEnd, bool normalDebitBalance)
        {
            var accountId = account.Id;
            // Debits and credits are accumulated raw and netted once at the end, so the sign
            // convention is applied in a single place.
            decimal debits = 0;
            decimal credits = 0;

            // 1) Cash movements: deposits in, expenses and bill payments out.
            debits += await _context.Payments
                .Where(p => p.DepositAccountId == accountId && p.PaymentDate < beforeDate)
                .SumAsync(p => (decimal?)p.Amount) ?? 0m;

            // Every sum casts to decimal? so that SumAsync yields null rather than failing when no
            // rows match, and `?? 0m` turns that into zero. Every filter uses a strict `<
            // beforeDate`, so a posting exactly at the period start stays in the period.
            credits += await _context.Expenses
                .Where(e => e.PaymentAccountId == accountId && e.Date < beforeDate)
                .SumAsync(e => (decimal?)e.Amount) ?? 0m;

            credits += await _context.BillPayments
                .Where(bp => bp.BankAccountId == accountId && bp.PaymentDate < beforeDate)
                .SumAsync(bp => (decimal?)bp.Amount) ?? 0m;

            // 2) Revenue: invoice lines crediting this account.
            credits += await _context.InvoiceItems
                .Where(ii => ii.RevenueAccountId == accountId
                    && ii.Invoice.Status != InvoiceStatus.Draft
                    && ii.Invoice.Status != InvoiceStatus.Voided
                    && ii.Invoice.InvoiceDate < beforeDate)
                .SumAsync(ii => (decimal?)ii.TotalPrice) ?? 0m;

            // 3) Sales tax collected into this account.
            credits += await _context.Invoices
                .Where(i => i.SalesTaxAccountId == accountId
                    && i.TaxAmount > 0
                    && i.Status != InvoiceStatus.Draft
                    && i.Status != InvoiceStatus.Voided
                    && i.InvoiceDate < beforeDate)
                .SumAsync(i => (decimal?)i.TaxAmount) ?? 0m;

            // 4) Expenses and bill line items debiting this account.
            debits += await _context.Expenses
                .Where(e => e.ExpenseAccountId == accountId && e.Date < beforeDate)
                .SumAsync(e => (decimal?)e.Amount) ?? 0m;

            // Same status and account filters as the bill-line section of the ledger, keeping the
            // opening balance consistent with the entries that follow it.
            debits += await _context.BillLineItems
                .Where(bli => bli.AccountId == accountId
                    && bli.Bill.Status != BillStatus.Draft
                    && bli.Bill.Status != BillStatus.Voided
                    && bli.Bill.BillDate < beforeDate)
                .SumAsync(bli => (decimal?)bli.Amount) ?? 0m;

            // 5) Receivable account: invoices booked prior minus payments received prior.
            if (account.AccountSubType == AccountSubType.AccountsReceivable)
            {
                // Mirrors the ledger's receivable section: no account-id filter, so every posted
                // invoice dated before the period adds its Total.
                debits += await _context.Invoices
                    .Where(i => i.Status != InvoiceStatus.Draft && i.Status != InvoiceStatus.Voided && i.InvoiceDate < beforeDate)
                    .SumAsync(i => (decimal?)i.Total) ?? 0m;

                // Every payment before the period is credited, with no account filter, as in the
                // ledger's receivable section.
                credits += await _context.Payments
                    .Where(p => p.PaymentDate < beforeDate)
                    .SumAsync(p => (decimal?)p.Amount) ?? 0m;
            }

            // 6) Payable account: bills booked prior minus payments made prior.
            if (account.AccountSubType == AccountSubType.AccountsPayable)
            {
                // Only bills booked to this payable account, excluding drafts and voided bills,
                // add their Total as credits.
                credits += await _context.Bills
                    .Where(b => b.APAccountId == accountId && b.Status != BillStatus.Draft && b.Status != BillStatus.Voided && b.BillDate < beforeDate)
                    .SumAsync(b => (decimal?)b.Total) ?? 0m;

                // Payments made before the period are matched through the bill's APAccountId, as
                // in the ledger's payable section.
                debits += await _context.BillPayments
                    .Where(bp => bp.Bill.APAccountId == accountId && bp.PaymentDate < beforeDate)
                    .SumAsync(bp => (decimal?)bp.Amount) ?? 0m;
            }

            // Net the prior postings with the sign of the account's normal balance.
            decimal openingDelta = normalDebitBalance ? debits - credits : credits - debits;

            // Account.OpeningBalance counts unless it is dated after the period end.
            decimal fromOpening = 0m;
            // Only an OpeningBalanceDate whose date falls after periodEnd excludes the stored
            // balance. One dated before or inside the period, or with no date, is counted in full.
            // Example: for a period ending on the 31st, an opening balance dated the next day is
            // dropped and only the prior postings remain.
            if (account.OpeningBalanceDate.HasValue && account.OpeningBalanceDate.Value.Date > periodEnd)
                fromOpening = 0m;
            else
                fromOpening = account.OpeningBalance;

            // The result is already in the normal-balance sign. Example: a credit-normal account
            // with OpeningBalance 500, prior credits 300 and prior debits 100 returns 500 + 200 =
            // 700.
            return fromOpening + openingDelta;
        }
    }
}
