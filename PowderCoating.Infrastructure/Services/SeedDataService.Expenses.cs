/*
 * Seeds a company with a fixed set of 24 sample expenses dated 1 to 95 days before the current
 * time, and only when the company has none yet. SeedExpenseDataAsync checks for existing expenses,
 * looks up that company's payment accounts, expense accounts and vendors, resets the shared
 * per-run fields, and then calls SeedExpenseAsync once per expense in a fixed order.
 * SeedExpenseAsync builds each expense number from those fields, saves the expense at once and
 * increments the count that SeedExpenseDataAsync returns. The fields must be reset before the
 * first SeedExpenseAsync call, because that method reads and advances them.
 */
namespace PowderCoating.Infrastructure.Services;

using Microsoft.EntityFrameworkCore;
using CoreEnums = PowderCoating.Core.Enums;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;

public partial class SeedDataService : ISeedDataService
{
    // Per-run state of SeedExpenseDataAsync, shared with SeedExpenseAsync: the number prefix, the
    // count of expenses saved and the next sequence number.
    private string _expensePrefix = string.Empty;
    private int _seeded;
    private int _expSeq;

    /// <summary>
    /// Returns the number of expenses saved. It returns 0 when the company already has a
    /// non-deleted expense, when no checking account exists, or when no fallback expense account is
    /// found. Otherwise it returns 24, one for each SeedExpenseAsync call below.
    /// </summary>
    public async Task<int> SeedExpenseDataAsync(Company company)
    {
        // Idempotency: only seed if the tenant has no expenses yet
        var existing = await _context.Set<Expense>().IgnoreQueryFilters()
            .CountAsync(e => e.CompanyId == company.Id && !e.IsDeleted);
        // Any single live expense blocks the whole seed. Running this again after a full or
        // partial seed therefore adds nothing.
        if (existing > 0) return 0;

        // Resolve accounts from the chart of accounts
        var bank       = await _context.Set<Account>().IgnoreQueryFilters().FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountSubType == CoreEnums.AccountSubType.Checking);
        // Each lookup bypasses global query filters, so the company and soft-delete conditions are
        // written out here. FirstOrDefaultAsync yields null when nothing matches. Every lookup
        // except bank has a fallback further down.
        var creditCard = await _context.Set<Account>().IgnoreQueryFilters().FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountSubType == CoreEnums.AccountSubType.CreditCard);
        var utilities  = await _context.Set<Account>().IgnoreQueryFilters().FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountNumber == "6600");
        var rent       = await _context.Set<Account>().IgnoreQueryFilters().FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountNumber == "6500");
        var marketing  = await _context.Set<Account>().IgnoreQueryFilters().FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountNumber == "6000");
        var office     = await _context.Set<Account>().IgnoreQueryFilters().FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountNumber == "6800");
        var cardFees   = await _context.Set<Account>().IgnoreQueryFilters().FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountNumber == "6900");
        var insurance  = await _context.Set<Account>().IgnoreQueryFilters().FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountNumber == "6200");

        // This check runs before any write, so a missing checking account leaves the database
        // unchanged.
        if (bank == null) return 0; // chart of accounts not seeded yet — nothing to do

        // The fallback order is utilities, then rent, then marketing, and last any expense-type
        // account. For example, if only rent exists, every category lookup that comes back null
        // uses rent.
        var defaultCat = utilities ?? rent ?? marketing
            ?? await _context.Set<Account>().IgnoreQueryFilters().FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountType == CoreEnums.AccountType.Expense);
        if (defaultCat == null) return 0;

        // Vendors for supplier-linked expenses
        var vendors = await _context.Set<Vendor>().IgnoreQueryFilters()
            .Where(v => v.CompanyId == company.Id && !v.IsDeleted).ToListAsync();

        // One timestamp anchors every date and the prefix, so all expenses in a run share one
        // prefix.
        var now = DateTime.UtcNow;
        // The prefix holds a two-digit year and a two-digit month; month 3 formats as 03.
        _expensePrefix = $"EXP-{now:yy}{now.Month:D2}-";
        _seeded = 0;
        // Starting at 1 makes the first expense number end in 001. After all 24 calls, the last
        // one ends in 024.
        _expSeq = 1;

        // Card-paid expenses are charged to the checking account when the company has no credit
        // card account.
        var cardAccount = creditCard ?? bank;
        var officeCat = office ?? defaultCat;

        // Monthly rent
        await SeedExpenseAsync(now.AddDays(-95), null, rent ?? defaultCat, bank, CoreEnums.PaymentMethod.Check, 2400.00m, "Shop rent — 3 months ago");
        await SeedExpenseAsync(now.AddDays(-65), null, rent ?? defaultCat, bank, CoreEnums.PaymentMethod.Check, 2400.00m, "Shop rent — 2 months ago");
        await SeedExpenseAsync(now.AddDays(-35), null, rent ?? defaultCat, bank, CoreEnums.PaymentMethod.Check, 2400.00m, "Shop rent — last month");
        await SeedExpenseAsync(now.AddDays(-3), null, rent ?? defaultCat, bank, CoreEnums.PaymentMethod.Check, 2400.00m, "Shop rent — current month");

        // Monthly utilities
        await SeedExpenseAsync(now.AddDays(-88), null, utilities ?? defaultCat, bank, CoreEnums.PaymentMethod.BankTransferACH, 218.44m, "Natural gas — 3 months ago");
        await SeedExpenseAsync(now.AddDays(-58), null, utilities ?? defaultCat, bank, CoreEnums.PaymentMethod.BankTransferACH, 241.60m, "Natural gas — 2 months ago");
        await SeedExpenseAsync(now.AddDays(-28), null, utilities ?? defaultCat, bank, CoreEnums.PaymentMethod.BankTransferACH, 196.30m, "Natural gas — last month");

        // Insurance
        await SeedExpenseAsync(now.AddDays(-90), null, insurance ?? defaultCat, bank, CoreEnums.PaymentMethod.Check, 785.00m, "Business liability insurance — quarterly premium Q1");
        await SeedExpenseAsync(now.AddDays(-1), null, insurance ?? defaultCat, bank, CoreEnums.PaymentMethod.Check, 785.00m, "Business liability insurance — quarterly premium Q2");

        // Marketing
        await SeedExpenseAsync(now.AddDays(-80), null, marketing ?? defaultCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 150.00m, "Google Ads — local search campaign");
        await SeedExpenseAsync(now.AddDays(-50), null, marketing ?? defaultCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 150.00m, "Google Ads — local search campaign");
        await SeedExpenseAsync(now.AddDays(-20), null, marketing ?? defaultCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 175.00m, "Google Ads — expanded local campaign");
        await SeedExpenseAsync(now.AddDays(-15), null, marketing ?? defaultCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 89.00m, "Yelp advertising — monthly");
        await SeedExpenseAsync(now.AddDays(-5), null, marketing ?? defaultCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 175.00m, "Google Ads — current month");

        // Software subscription
        await SeedExpenseAsync(now.AddDays(-90), null, office ?? defaultCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 29.00m, "QuickBooks subscription — monthly");
        await SeedExpenseAsync(now.AddDays(-60), null, office ?? defaultCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 29.00m, "QuickBooks subscription — monthly");
        await SeedExpenseAsync(now.AddDays(-30), null, office ?? defaultCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 29.00m, "QuickBooks subscription — monthly");
        await SeedExpenseAsync(now.AddDays(-2), null, office ?? defaultCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 29.00m, "QuickBooks subscription — monthly");

        // Office supplies — linked to a vendor
        var officeVendor = vendors.FirstOrDefault();
        await SeedExpenseAsync(now.AddDays(-75), officeVendor?.Id, officeCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 63.40m, "Office supplies — printer paper, labels, pens");
        await SeedExpenseAsync(now.AddDays(-8), officeVendor?.Id, officeCat, cardAccount, CoreEnums.PaymentMethod.CreditDebitCard, 47.83m, "Office supplies — printer paper, pens, labels");

        // Card processing fees
        await SeedExpenseAsync(now.AddDays(-85), null, cardFees ?? defaultCat, bank, CoreEnums.PaymentMethod.BankTransferACH, 28.50m, "Monthly card processing fees");
        await SeedExpenseAsync(now.AddDays(-55), null, cardFees ?? defaultCat, bank, CoreEnums.PaymentMethod.BankTransferACH, 31.20m, "Monthly card processing fees");
        await SeedExpenseAsync(now.AddDays(-25), null, cardFees ?? defaultCat, bank, CoreEnums.PaymentMethod.BankTransferACH, 29.80m, "Monthly card processing fees");
        await SeedExpenseAsync(now.AddDays(-3), null, cardFees ?? defaultCat, bank, CoreEnums.PaymentMethod.BankTransferACH, 32.15m, "Monthly card processing fees");

        // The count comes from the field, so it covers only saves that completed.
        return _seeded;
    }

    /// <summary>
    /// Saves one expense numbered from the current run's prefix and sequence, under the company
    /// that owns the expense account, and counts it in <see cref="_seeded"/>.
    /// </summary>
    private async Task SeedExpenseAsync(DateTime date, int? vendorId, Account expenseAccount, Account paymentAccount,
        CoreEnums.PaymentMethod paymentMethod, decimal amount, string memo)
    {
        // CompanyId comes from the expense account. Every account passed in was looked up under
        // the same company, so the expense and its accounts match. CreatedAt is set to the
        // backdated expense date rather than to the current time.
        var expense = new Expense
        {
            ExpenseNumber = $"{_expensePrefix}{_expSeq++:D3}",
            Date = date,
            VendorId = vendorId,
            ExpenseAccountId = expenseAccount.Id,
            PaymentAccountId = paymentAccount.Id,
            PaymentMethod = paymentMethod,
            Amount = amount,
            Memo = memo,
            CompanyId = expenseAccount.CompanyId,
            CreatedAt = date
        };

        await _context.Set<Expense>().AddAsync(expense);
        // Each expense is saved on its own. If a save throws, the expenses saved before it remain,
        // and the next run returns 0 because the existing-expense check finds them.
        await _context.SaveChangesAsync();
        // The count rises only after the save succeeds, so a failed save is never counted.
        _seeded++;
    }
}
