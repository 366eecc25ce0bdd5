/*
 * Creates a fixed set of demo invoices for one company from its existing priced jobs.
 * SeedDemoInvoicesAsync returns early if the company already has invoices. Otherwise it loads the
 * jobs, the accounts and a preparing user, then runs a local helper 27 times with set statuses,
 * ages, terms and payment details. The helper cycles through the jobs, hands out sequential
 * invoice numbers and calls CreateDemoInvoiceAsync. That method builds the lines, tax, totals and
 * any payment, then saves each invoice on its own.
 */
using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Infrastructure.Data;
using Microsoft.AspNetCore.Identity;

namespace PowderCoating.Infrastructure.Services;

public partial class SeedDataService : ISeedDataService
{
    /// <summary>
    /// Returns how many invoices were created, or 0 when nothing was seeded. IgnoreQueryFilters
    /// bypasses EF Core global filters, so the explicit CompanyId and IsDeleted conditions are what
    /// scope every query here.
    /// </summary>
    public async Task<int> SeedDemoInvoicesAsync(Company company)
    {
        // Idempotent - skip if this company already has invoices.
        if (await _context.Set<Invoice>().IgnoreQueryFilters()
            .Where(i => i.CompanyId == company.Id && !i.IsDeleted).CountAsync() > 0)
            return 0;

        // Only jobs with a positive FinalPrice and a customer are used. JobItems are loaded
        // because CreateDemoInvoiceAsync copies them into invoice lines. Ordering by Id makes the
        // job-to-invoice assignment repeatable.
        var jobs = await _context.Set<Job>()
            .IgnoreQueryFilters()
            .Include(j => j.JobItems)
            .Where(j => j.CompanyId == company.Id && !j.IsDeleted && j.FinalPrice > 0 && j.CustomerId > 0)
            .OrderBy(j => j.Id)
            .ToListAsync();
        // With no usable jobs there is nothing to invoice, so no invoices are created.
        if (jobs.Count == 0) return 0;

        // Any of these lookups may return null when the chart of accounts lacks that number or
        // subtype; the nulls are passed on to CreateDemoInvoiceAsync as they are.
        var revenueAcct = await _context.Set<Account>().IgnoreQueryFilters()
            .FirstOrDefaultAsync(a => a.CompanyId == company.Id && a.AccountNumber == "4000" && !a.IsDeleted);
        await _context.Set<Account>().IgnoreQueryFilters()
            .FirstOrDefaultAsync(a => a.CompanyId == company.Id && a.AccountNumber == "4100" && !a.IsDeleted);
        var checkingAcct = await _context.Set<Account>().IgnoreQueryFilters()
            .FirstOrDefaultAsync(a => a.CompanyId == company.Id && a.AccountSubType == AccountSubType.Checking && !a.IsDeleted);
        var salesTaxAcct = await _context.Set<Account>().IgnoreQueryFilters()
            .FirstOrDefaultAsync(a => a.CompanyId == company.Id && a.AccountNumber == "2200" && !a.IsDeleted);

        // Takes the first user found for the company, which may be null. In that case PreparedById
        // and the payment's RecordedById stay null.
        var preparedBy = await _userManager.Users.FirstOrDefaultAsync(u => u.CompanyId == company.Id);

        var now = DateTime.UtcNow;
        // The prefix is "INV-", the two-digit year, the two-digit month and a dash, so the first
        // number reads INV-yyMM-0001.
        var pfx = $"INV-{now:yy}{now.Month:D2}-";
        // seq, seeded and ji are captured and advanced by SeedOneAsync, so each call sees the
        // counts left by the previous one.
        int seq = 1, seeded = 0, ji = 0;

        async Task SeedOneAsync(InvoiceStatus stat, int daysAgo, int payDays, decimal tax, string terms, string? notes,
            PaymentMethod pm, string? reference)
        {
            // Round-robin over the jobs. With 10 jobs, the 27 calls use indexes 0–9, 0–9, then
            // 0–6, so jobs get more than one invoice.
            var job = jobs[ji % jobs.Count]; ji++;
            // seq++ is read before the call, giving 0001, 0002 and so on in call order, padded to
            // four digits.
            await CreateDemoInvoiceAsync(company.Id, job.CustomerId, job, stat, daysAgo, payDays,
                $"{pfx}{seq++:D4}", tax, terms, notes, revenueAcct, checkingAcct, salesTaxAcct,
                preparedBy, pm, reference);
            // Counted only after CreateDemoInvoiceAsync completes, so an exception stops seeding and nothing is
            // returned.
            seeded++;
        }

        // Paid.
        await SeedOneAsync(InvoiceStatus.Paid, 88, 30, 0m, "Net 30", "Thank you for your business!", PaymentMethod.CreditDebitCard, null);
        await SeedOneAsync(InvoiceStatus.Paid, 84, 30, 7.50m, "Net 30", "Thank you for your business!", PaymentMethod.Check, "CHK-1041");
        await SeedOneAsync(InvoiceStatus.Paid, 80, 14, 0m, "Net 14", "Thank you!", PaymentMethod.Cash, null);
        await SeedOneAsync(InvoiceStatus.Paid, 76, 30, 7.50m, "Net 30", "Thank you for your business!", PaymentMethod.CreditDebitCard, null);
        await SeedOneAsync(InvoiceStatus.Paid, 72, 30, 0m, "Net 30", "Thank you!", PaymentMethod.DigitalPayment, null);
        await SeedOneAsync(InvoiceStatus.Paid, 68, 30, 7.50m, "Net 30", "Thank you for your business!", PaymentMethod.Check, "CHK-1044");
        await SeedOneAsync(InvoiceStatus.Paid, 62, 30, 0m, "Net 30", "Thank you!", PaymentMethod.CreditDebitCard, null);
        await SeedOneAsync(InvoiceStatus.Paid, 58, 30, 7.50m, "Net 30", "Thank you for your business!", PaymentMethod.Check, "CHK-1048");
        await SeedOneAsync(InvoiceStatus.Paid, 55, 14, 0m, "Due on receipt", "Paid on completion.", PaymentMethod.Cash, null);
        await SeedOneAsync(InvoiceStatus.Paid, 51, 30, 7.50m, "Net 30", "Thank you!", PaymentMethod.CreditDebitCard, null);
        await SeedOneAsync(InvoiceStatus.Paid, 47, 30, 0m, "Net 30", "Thank you for your business!", PaymentMethod.DigitalPayment, null);
        await SeedOneAsync(InvoiceStatus.Paid, 43, 30, 7.50m, "Net 30", "Thank you!", PaymentMethod.Check, "CHK-1052");
        // Partially paid.
        await SeedOneAsync(InvoiceStatus.PartiallyPaid, 40, 30, 0m, "Net 30", "50% deposit received — balance due.", PaymentMethod.Check, "CHK-1053");
        await SeedOneAsync(InvoiceStatus.PartiallyPaid, 37, 30, 7.50m, "Net 30", "Deposit on file — balance due on pickup.", PaymentMethod.CreditDebitCard, null);
        // Paid.
        await SeedOneAsync(InvoiceStatus.Paid, 32, 30, 0m, "Net 30", "Thank you!", PaymentMethod.CreditDebitCard, null);
        await SeedOneAsync(InvoiceStatus.Paid, 28, 30, 7.50m, "Net 30", "Thank you for your business!", PaymentMethod.Check, "CHK-1056");
        await SeedOneAsync(InvoiceStatus.Paid, 24, 14, 0m, "Net 14", "Thank you!", PaymentMethod.Cash, null);
        await SeedOneAsync(InvoiceStatus.Paid, 20, 30, 7.50m, "Net 30", "Thank you for your business!", PaymentMethod.CreditDebitCard, null);
        await SeedOneAsync(InvoiceStatus.Paid, 16, 30, 0m, "Net 30", "Thank you!", PaymentMethod.DigitalPayment, null);
        // Partially paid.
        await SeedOneAsync(InvoiceStatus.PartiallyPaid, 14, 30, 7.50m, "Net 30", "50% deposit received.", PaymentMethod.Check, "CHK-1060");
        await SeedOneAsync(InvoiceStatus.PartiallyPaid, 11, 30, 0m, "Net 30", "50% deposit — balance due on completion.", PaymentMethod.CreditDebitCard, null);
        // Sent.
        await SeedOneAsync(InvoiceStatus.Sent, 9, 30, 7.50m, "Net 30", "Payment due within 30 days.", PaymentMethod.CreditDebitCard, null);
        await SeedOneAsync(InvoiceStatus.Sent, 6, 30, 0m, "Net 30", "Payment due within 30 days.", PaymentMethod.CreditDebitCard, null);
        // Dated 35 days back with Net 14 terms, so its due date fell 21 days ago while it is still
        // unpaid.
        await SeedOneAsync(InvoiceStatus.Sent, 35, 14, 7.50m, "Net 14", "PAST DUE — please remit payment immediately.", PaymentMethod.CreditDebitCard, null);
        await SeedOneAsync(InvoiceStatus.Sent, 4, 30, 0m, "Net 30", "Payment due within 30 days.", PaymentMethod.CreditDebitCard, null);
        await SeedOneAsync(InvoiceStatus.Sent, 2, 30, 7.50m, "Net 30", "Payment due within 30 days.", PaymentMethod.CreditDebitCard, null);
        // Draft.
        await SeedOneAsync(InvoiceStatus.Draft, 1, 30, 0m, "Net 30", null, PaymentMethod.CreditDebitCard, null);
        // Equals 27 when every call succeeds.
        return seeded;
    }

    /// <summary>
    /// Saves one demo invoice for a job: its lines copy the job's items (or one line for the job
    /// price when it has none), tax is <paramref name="taxPercent"/> percent of the subtotal, a Paid
    /// invoice gets one payment for its total and a PartiallyPaid one a payment for half of it.
    /// </summary>
    private async Task CreateDemoInvoiceAsync(int companyId, int customerId, Job job, InvoiceStatus status, int daysAgo, int payDays,
        string invoiceNumber, decimal taxPercent, string terms, string? notes, Account? revenueAccount,
        Account? checkingAccount, Account? salesTaxAccount, ApplicationUser? preparedBy,
        PaymentMethod paymentMethod, string? reference)
    {
        // Includes the current time of day, shifted back by daysAgo whole days.
        var invoiceDate = DateTime.UtcNow.AddDays(-daysAgo);

        // Each job item becomes one line with the same amounts. DisplayOrder is 1-based in the
        // job's item order.
        var items = job.JobItems.Select((ji, n) => new InvoiceItem
        {
            SourceJobItemId = ji.Id,
            Description = ji.Description,
            Quantity = ji.Quantity,
            UnitPrice = ji.UnitPrice,
            TotalPrice = ji.TotalPrice,
            ColorName = ji.ColorName,
            DisplayOrder = n + 1,
            RevenueAccountId = revenueAccount?.Id,
            CompanyId = companyId
        }).ToList();
        // A job without items still gets one line priced at its FinalPrice, so the subtotal is
        // never empty.
        if (items.Count == 0)
        {
            items.Add(new InvoiceItem { Description = job.Description, Quantity = 1, UnitPrice = job.FinalPrice, TotalPrice = job.FinalPrice,
                DisplayOrder = 1, RevenueAccountId = revenueAccount?.Id, CompanyId = companyId });
        }

        var subTotal = items.Sum(i => i.TotalPrice);
        // decimal Math.Round defaults to rounding half to even. Example: a subtotal of 250.00 at
        // 7.50 gives 18.75 tax and a 268.75 total. A PartiallyPaid invoice then records 134.375,
        // rounded to 134.38.
        var taxAmount = Math.Round(subTotal * taxPercent / 100m, 2);
        var total = subTotal + taxAmount;
        // Sent and Draft invoices get 0, which later means no payment row.
        var amountPaid = status == InvoiceStatus.Paid ? total
            : status == InvoiceStatus.PartiallyPaid ? Math.Round(total / 2m, 2)
            : 0m;
        // A full payment arrives at the end of the terms, or today if they have not run out yet; a
        // deposit on the invoice date.
        var paymentDate = status == InvoiceStatus.Paid ? invoiceDate.AddDays(Math.Min(payDays, daysAgo)) : invoiceDate;

        // Only Draft has no SentDate, and only Paid gets a PaidDate. CreatedAt is backdated to the
        // invoice date so the demo history looks consistent.
        var invoice = new Invoice
        {
            InvoiceNumber = invoiceNumber,
            JobId = job.Id,
            CustomerId = customerId,
            PreparedById = preparedBy?.Id,
            Status = status,
            InvoiceDate = invoiceDate,
            DueDate = invoiceDate.AddDays(payDays),
            SentDate = status == InvoiceStatus.Draft ? null : invoiceDate,
            PaidDate = status == InvoiceStatus.Paid ? paymentDate : null,
            SubTotal = subTotal,
            TaxPercent = taxPercent,
            TaxAmount = taxAmount,
            Total = total,
            AmountPaid = amountPaid,
            Terms = terms,
            Notes = notes,
            SalesTaxAccountId = salesTaxAccount?.Id,
            InvoiceItems = items,
            CompanyId = companyId,
            CreatedAt = invoiceDate
        };

        // At most one payment is attached, for the full total or the half deposit.
        if (amountPaid > 0)
        {
            invoice.Payments.Add(new Payment
            {
                Amount = amountPaid,
                PaymentDate = paymentDate,
                PaymentMethod = paymentMethod,
                Reference = reference,
                RecordedById = preparedBy?.Id,
                DepositAccountId = checkingAccount?.Id,
                CompanyId = companyId
            });
        }

        // Saving inside this method commits each invoice separately. If a later one fails, earlier
        // ones stay saved, and the next run finds invoices and returns 0.
        await _context.Set<Invoice>().AddAsync(invoice);
        await _context.SaveChangesAsync();
    }
}
