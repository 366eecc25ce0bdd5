/*
 * Builds a fresh company's books and checks two services against them:
 * ILedgerService.GetAccountLedgerAsync and IAccountBalanceService. The books hold a seeded chart
 * of accounts, an opening balance on checking, and invoices, payments, bills, a bill payment and
 * expenses spread over February to April. Some of these documents are draft or voided so that the
 * ledger's exclusions can be checked. Each test creates its own company through AddBooksAsync and
 * uses a request scope signed in as that company's user, so the services only see its accounts.
 * Expected figures are worked by hand from the seeded documents, as the inline notes show.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Core.Interfaces;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Tests;

/// <summary>Account ledger and account balance maintenance.</summary>
[Collection(AppCollection.Name)]
public class LedgerTests(AppFixture app)
{
    /// <summary>
    /// Date-only period bounds, so the whole of March is covered.
    /// </summary>
    private static readonly DateTime March1 = new(2025, 3, 1);
    private static readonly DateTime March31 = new(2025, 3, 31);

    /// <summary>Company books: seeded chart, checking opening 1,000 on 2025-01-01, February and March documents.</summary>
    private sealed record Books(Company Company, string Email, Dictionary<string, int> Account);

    /// <summary>
    /// Seeds the chart, adjusts checking, adds the documents, and returns the account Ids keyed by
    /// account number. The accounts are loaded through the same raw context, so the opening balance
    /// change on checking is saved together with the documents at the single SaveChangesAsync
    /// below.
    /// </summary>
    private async Task<Books> AddBooksAsync()
    {
        var company = await TestData.AddCompanyAsync(app, "LDG");
        var email = await TestData.AddUserAsync(app, company);
        await using var db = app.RawContext();
        await SeedData.SeedChartOfAccountsAsync(db, company);
        var accounts = await db.Accounts.IgnoreQueryFilters().Where(a => a.CompanyId == company.Id).ToListAsync();
        var checking = accounts.Single(a => a.AccountNumber == "1000");
        checking.OpeningBalance = 1000m;
        checking.OpeningBalanceDate = new DateTime(2025, 1, 1);
        int Id(string number) => accounts.Single(a => a.AccountNumber == number).Id;
        // Account numbers from the seeded chart that the documents post to. Each number must exist
        // exactly once, or Single throws.
        int cash = Id("1000"), ap = Id("2000"), tax = Id("2200"), sales = Id("4000"), supplies = Id("6200"), rent = Id("6000");
        var cid = company.Id;

        var customer = new Customer { CompanyId = cid, CompanyName = "Ledger Customer", IsCommercial = true };
        var vendor = new Vendor { CompanyId = cid, CompanyName = "Ledger Vendor" };
        Invoice NewInvoice(string number, InvoiceStatus status, DateTime date, decimal taxAmount, params decimal[] lines) => new()
        {
            CompanyId = cid, InvoiceNumber = number, Status = status, InvoiceDate = date, Customer = customer,
            SalesTaxAccountId = tax, TaxAmount = taxAmount, SubTotal = lines.Sum(), Total = lines.Sum() + taxAmount,
            InvoiceItems = lines.Select(l => new InvoiceItem
            {
                CompanyId = cid, Description = "Coating", Quantity = 1, UnitPrice = l, TotalPrice = l, RevenueAccountId = sales,
            }).ToList(),
        };
        // Builds a bill with one line for the whole amount, charged to the given account and owed
        // on payable account 2000.
        Bill NewBill(string number, BillStatus status, DateTime date, int account, decimal amount) => new()
        {
            CompanyId = cid, BillNumber = number, Status = status, BillDate = date, Vendor = vendor, APAccountId = ap,
            SubTotal = amount, Total = amount,
            LineItems = [new BillLineItem { CompanyId = cid, AccountId = account, Description = "Supplies", Quantity = 1, UnitPrice = amount, Amount = amount }],
        };
        // Builds an expense charged to supplies 6200 and paid out of checking 1000.
        Expense NewExpense(string number, DateTime date, decimal amount) => new()
        {
            CompanyId = cid, ExpenseNumber = number, Date = date, Vendor = vendor, ExpenseAccountId = supplies,
            PaymentAccountId = cash, Amount = amount,
        };

        // INV-0 is a February invoice of 440, paid with 200 in February and 240 on the first of
        // March. INV-1 is a March invoice of 660 paid only in April. The draft and voided invoices
        // carry amounts that would show up in any total that failed to exclude them.
        var paidLater = NewInvoice("INV-0", InvoiceStatus.Sent, new DateTime(2025, 2, 5), 40m, 400m);
        var march = NewInvoice("INV-1", InvoiceStatus.Paid, new DateTime(2025, 3, 10), 60m, 500m, 100m);
        db.Invoices.AddRange(paidLater, march,
            NewInvoice("INV-D", InvoiceStatus.Draft, new DateTime(2025, 2, 12), 99m, 999m),
            NewInvoice("INV-V", InvoiceStatus.Voided, new DateTime(2025, 3, 12), 88m, 888m));
        db.Payments.AddRange(
            new Payment { CompanyId = cid, Invoice = paidLater, Amount = 200m, PaymentDate = new DateTime(2025, 2, 10), DepositAccountId = cash },
            new Payment { CompanyId = cid, Invoice = paidLater, Amount = 240m, PaymentDate = March1, DepositAccountId = cash },
            new Payment { CompanyId = cid, Invoice = march, Amount = 660m, PaymentDate = new DateTime(2025, 4, 1), DepositAccountId = cash });
        // BILL-1 is March rent of 120, paid within March by BP-1 from checking. BILL-0 is an open
        // February supplies bill of 150, and the voided and draft bills must be ignored.
        var marchBill = NewBill("BILL-1", BillStatus.Paid, new DateTime(2025, 3, 5), rent, 120m);
        db.Bills.AddRange(marchBill,
            NewBill("BILL-0", BillStatus.Open, new DateTime(2025, 2, 15), supplies, 150m),
            NewBill("BILL-V", BillStatus.Voided, new DateTime(2025, 2, 16), supplies, 90m),
            NewBill("BILL-D", BillStatus.Draft, new DateTime(2025, 3, 6), supplies, 70m));
        db.BillPayments.Add(new BillPayment
        {
            CompanyId = cid, PaymentNumber = "BP-1", Bill = marchBill, Vendor = vendor, BankAccountId = cash,
            PaymentDate = new DateTime(2025, 3, 15), Amount = 120m,
        });
        // EXP-0 falls one second before March and EXP-1 late on its last day. They pin down the
        // time-of-day edges of the period.
        db.Expenses.AddRange(
            NewExpense("EXP-0", new DateTime(2025, 2, 28, 23, 59, 59), 50m),
            NewExpense("EXP-1", new DateTime(2025, 3, 31, 23, 30, 0), 80m));
        await db.SaveChangesAsync();
        return new Books(company, email, accounts.ToDictionary(a => a.AccountNumber, a => a.Id));
    }

    [Fact]
    public async Task Ledger_OfCheckingOverMarch_OpensRunsAndCloses_UnknownAccountIsNull()
    {
        var books = await AddBooksAsync();
        await using var scope = app.RequestScope(books.Email);
        var ledgers = scope.ServiceProvider.GetRequiredService<ILedgerService>();

        // Times of day on both ends are dropped: whole days 1-31 March.
        var ledger = await ledgers.GetAccountLedgerAsync(books.Account["1000"], March1.AddHours(15), March31.AddHours(9));

        Assert.NotNull(ledger);
        Assert.Equal((March1, March31), (ledger.From, ledger.To));
        // INV-1's April payment of 660 is outside the period and must not appear.
        Assert.Equal(1150m, ledger.OpeningBalance); // 1,000 opening + 200 deposit - 50 expense (28 Feb 23:59:59)
        // The March 1 deposit is listed under its invoice's number. Running balance: 1150 + 240 =
        // 1390, then - 120 = 1270, then - 80 = 1190.
        Assert.Equal(
            [("INV-0", 240m, 0m, 1390m), ("BP-1", 0m, 120m, 1270m), ("EXP-1", 0m, 80m, 1190m)],
            ledger.Entries.Select(e => (e.Reference, e.Debit, e.Credit, e.RunningBalance)));
        // The credits are 120 + 80 = 200. The closing balance is 1150 + 240 - 200 = 1190.
        Assert.Equal((240m, 200m, 1190m), (ledger.PeriodDebits, ledger.PeriodCredits, ledger.ClosingBalance));

        await using var raw = app.RawContext();
        // An account of another company gives null, not an empty ledger.
        var foreignAccount = await raw.Accounts.IgnoreQueryFilters().FirstAsync(a => a.CompanyId != books.Company.Id);
        Assert.Null(await ledgers.GetAccountLedgerAsync(foreignAccount.Id, March1, March31));
    }

    [Theory]
    [InlineData("4000", 400, 0, 600, 1000)]   // sales revenue, credit-normal: voided invoice and earlier draft left out
    [InlineData("2200", 40, 0, 60, 100)]      // sales tax payable, credit-normal
    [InlineData("1200", 240, 660, 240, 660)]  // receivable, debit-normal: invoices 440 - 200 paid; March invoice 660, payment 240
    [InlineData("2000", 150, 120, 120, 150)]  // payable, credit-normal: earlier voided bill and March draft left out
    [InlineData("6200", 200, 80, 0, 280)]     // supplies expense, debit-normal: bill line 150 + expense 50; March expense 80
    public async Task Ledger_TakesTheNormalSideOfEachAccountType_AndLeavesOutDraftAndVoidedDocuments(
        string number, decimal opening, decimal debits, decimal credits, decimal closing)
    {
        var books = await AddBooksAsync();
        await using var scope = app.RequestScope(books.Email);
        var ledgers = scope.ServiceProvider.GetRequiredService<ILedgerService>();

        var ledger = await ledgers.GetAccountLedgerAsync(books.Account[number], March1, March31);

        // The closing balance is the opening balance plus the period's activity on the account's
        // normal side. For debit-normal receivable 1200: 240 + 660 - 240 = 660. For credit-normal
        // payable 2000: 150 + 120 - 120 = 150.
        Assert.Equal((opening, debits, credits, closing),
            (ledger!.OpeningBalance, ledger.PeriodDebits, ledger.PeriodCredits, ledger.ClosingBalance));
        // Every account in the data has at least one March entry, so Last() has something to read,
        // and the final running balance must match the closing balance.
        Assert.Equal(closing, ledger.Entries.Last().RunningBalance);
    }

    [Fact]
    public async Task Ledger_PeriodEdges_NextPeriodOpensAtThisClosing_OpeningBalanceDatedLaterIsLeftOut()
    {
        var books = await AddBooksAsync();
        await using var scope = app.RequestScope(books.Email);
        var ledgers = scope.ServiceProvider.GetRequiredService<ILedgerService>();

        // For every posted account, each month's closing balance must equal the next month's
        // opening balance, across both the February-to-March and March-to-April boundaries.
        foreach (var number in new[] { "1000", "1200", "2000", "2200", "4000", "6000", "6200" })
        {
            var feb = await ledgers.GetAccountLedgerAsync(books.Account[number], new DateTime(2025, 2, 1), new DateTime(2025, 2, 28));
            var mar = await ledgers.GetAccountLedgerAsync(books.Account[number], March1, March31);
            var apr = await ledgers.GetAccountLedgerAsync(books.Account[number], new DateTime(2025, 4, 1), new DateTime(2025, 4, 30));
            Assert.Equal(feb!.ClosingBalance, mar!.OpeningBalance);
            Assert.Equal(mar.ClosingBalance, apr!.OpeningBalance);
        }

        // December lies before checking's opening balance date, so even the 1,000 opening is left
        // out and both balances are 0.
        var december = await ledgers.GetAccountLedgerAsync(books.Account["1000"], new DateTime(2024, 12, 1), new DateTime(2024, 12, 31));
        Assert.Equal((0m, 0m), (december!.OpeningBalance, december.ClosingBalance));
    }

    [Fact]
    public async Task Balance_DebitAndCredit_StageTheChange_TheUnitOfWorkSavesIt()
    {
        var books = await AddBooksAsync();
        await using var scope = app.RequestScope(books.Email);
        var balances = scope.ServiceProvider.GetRequiredService<IAccountBalanceService>();

        // DebitAsync and CreditAsync only stage the change: the separate raw context still reads 0
        // until the scope's unit of work saves. Checking's stored balance starts at 0 despite its
        // opening balance.
        await balances.DebitAsync(books.Account["1000"], 100m);
        await balances.CreditAsync(books.Account["2200"], 45m);

        await using var raw = app.RawContext();
        Assert.Equal(0m, await BalanceAsync(raw, books.Account["1000"]));
        await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().CompleteAsync();
        Assert.Equal(100m, await BalanceAsync(raw, books.Account["1000"]));
        // A credit on credit-normal sales tax raises its balance, just as a debit raises
        // debit-normal checking.
        Assert.Equal(45m, await BalanceAsync(raw, books.Account["2200"]));
    }

    [Fact]
    public async Task Balance_OppositeSideLowersTheBalance_NullZeroAndUnknownChangeNothing()
    {
        var books = await AddBooksAsync();
        await using var raw = app.RawContext();
        var foreignAccount = await raw.Accounts.IgnoreQueryFilters().FirstAsync(a => a.CompanyId != books.Company.Id);
        var foreignBalance = foreignAccount.CurrentBalance;
        await using var scope = app.RequestScope(books.Email);
        var balances = scope.ServiceProvider.GetRequiredService<IAccountBalanceService>();

        // Postings on the side opposite an account's normal side lower its balance, and here they
        // push it below zero. A null account id, a zero amount and another company's account are
        // expected to change nothing.
        await balances.CreditAsync(books.Account["1000"], 30m);  // Checking (debit-normal)
        await balances.CreditAsync(books.Account["5000"], 20m);  // cost of goods sold (debit-normal)
        await balances.DebitAsync(books.Account["6200"], 10m);   // supplies expense (debit-normal)
        await balances.DebitAsync(books.Account["4000"], 25m);   // sales revenue (credit-normal)
        await balances.DebitAsync(books.Account["2000"], 15m);   // payable (credit-normal)
        await balances.DebitAsync(null, 5m);
        await balances.CreditAsync(books.Account["1000"], 0m);
        await balances.DebitAsync(foreignAccount.Id, 5m);
        await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().CompleteAsync();

        Assert.Equal(-30m, await BalanceAsync(raw, books.Account["1000"]));
        Assert.Equal(-20m, await BalanceAsync(raw, books.Account["5000"]));
        Assert.Equal(10m, await BalanceAsync(raw, books.Account["6200"]));
        Assert.Equal(-25m, await BalanceAsync(raw, books.Account["4000"]));
        Assert.Equal(-15m, await BalanceAsync(raw, books.Account["2000"]));
        // The foreign account keeps the balance it had before the scope ran.
        Assert.Equal(foreignBalance, await BalanceAsync(raw, foreignAccount.Id));
    }

    [Fact]
    public async Task Balance_RecalculateAll_SetsEveryActiveAccountToItsLedgerClosing()
    {
        var books = await AddBooksAsync();
        await using (var db = app.RawContext())
        {
            var accounts = await db.Accounts.IgnoreQueryFilters().Where(a => a.CompanyId == books.Company.Id).ToListAsync();
            // Every balance is set to 999 so that any account the recalculation skips stays
            // visible. Account 3200 is made inactive for the same reason.
            accounts.ForEach(a => a.CurrentBalance = 999m);
            accounts.Single(a => a.AccountNumber == "3200").IsActive = false;
            await db.SaveChangesAsync();
        }
        await using var scope = app.RequestScope(books.Email);

        // Recalculation is expected to give each active account its all-time ledger closing
        // balance, including accounts with no postings.
        await scope.ServiceProvider.GetRequiredService<IAccountBalanceService>().RecalculateAllAsync(books.Company.Id);

        await using var raw = app.RawContext();
        var balances = await raw.Accounts.IgnoreQueryFilters().Where(a => a.CompanyId == books.Company.Id)
            .ToDictionaryAsync(a => a.AccountNumber, a => a.CurrentBalance);
        // Checking: 1,000 + deposits 200 + 240 + 660 - expenses 50 + 80 - bill payment 120.
        Assert.Equal(1850m, balances["1000"]);
        // Receivable: 440 + 660 invoiced, less 200 + 240 + 660 paid, leaves 0.
        Assert.Equal(0m, balances["1200"]);
        // Payable: the open 150 plus BILL-1's 120, less its 120 payment. The voided and draft
        // bills are excluded.
        Assert.Equal(150m, balances["2000"]);
        // Sales tax: 40 + 60. Sales: 400 + 600 from the two counted invoices.
        Assert.Equal(100m, balances["2200"]);
        Assert.Equal(1000m, balances["4000"]);
        Assert.Equal(120m, balances["6000"]);
        // Supplies: BILL-0's line of 150 plus expenses of 50 and 80.
        Assert.Equal(280m, balances["6200"]);
        // Account 4100 has no postings, so it goes from 999 to 0. The inactive 3200 keeps its 999.
        Assert.Equal(0m, balances["4100"]);
        Assert.Equal(999m, balances["3200"]);
    }

    /// <summary>
    /// Reads the stored CurrentBalance of one account, bypassing filters. It throws if the Id does
    /// not exist.
    /// </summary>
    private static async Task<decimal> BalanceAsync(ApplicationDbContext raw, int accountId) =>
        await raw.Accounts.IgnoreQueryFilters().AsNoTracking().Where(a => a.Id == accountId).Select(a => a.CurrentBalance).SingleAsync();
}
