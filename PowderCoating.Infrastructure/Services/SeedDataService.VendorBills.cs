/*
 * Seeds a company with fourteen sample vendor bills: nine paid in full, one partly paid and four
 * left open. SeedTestDataAsync returns 0 if the company already has bills, or lacks an
 * accounts-payable account, a checking account or any vendor. Otherwise it builds each Bill with
 * its line items and, where paid, a BillPayment. A local function gives each bill the next bill
 * number and each payment the next payment number, using counters shared across calls, and then
 * passes both to BillService.CreateBillAsync. The counters advance in call order, so the order of
 * the bill blocks fixes which numbers each bill and payment receive.
 */
using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

public partial class SeedDataService : ISeedDataService
{
    /// <summary>
    /// Returns the number of bills created: 0 when a guard stops it, otherwise one per completed
    /// CreateBillWithNumberAsync call, which is 14 when all succeed. Every query uses
    /// IgnoreQueryFilters, so each one filters on CompanyId and IsDeleted itself instead of relying
    /// on global filters.
    /// </summary>
    public async Task<int> SeedTestDataAsync(Company company)
    {
        // Any non-deleted bill for the company stops the seed, so a second call adds nothing. Bill
        // numbering restarts at 001 on every run, so a rerun in the same month would otherwise
        // repeat earlier bill numbers.
        if (await _context.Set<Bill>().IgnoreQueryFilters().CountAsync(b => b.CompanyId == company.Id && !b.IsDeleted) > 0) return 0;

        // The AP and checking accounts are found by subtype; if several match, FirstOrDefaultAsync
        // takes whichever the database returns first, since no OrderBy is given.
        var apAccount = await _context.Set<Account>().IgnoreQueryFilters()
            .FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountSubType == AccountSubType.AccountsPayable);
        var opCheck = await _context.Set<Account>().IgnoreQueryFilters()
            .FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountSubType == AccountSubType.Checking);
        // The four expense accounts are found by account number and are optional. A missing one
        // leaves its variable null, and the ?.Id on each line item then stores a null AccountId
        // instead of throwing.
        var cogs = await _context.Set<Account>().IgnoreQueryFilters()
            .FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountNumber == "5100");
        var sup = await _context.Set<Account>().IgnoreQueryFilters()
            .FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountNumber == "5200");
        var equip = await _context.Set<Account>().IgnoreQueryFilters()
            .FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountNumber == "6100");
        var utilities = await _context.Set<Account>().IgnoreQueryFilters()
            .FirstOrDefaultAsync(a => a.CompanyId == company.Id && !a.IsDeleted && a.AccountNumber == "6600");
        // Only these two accounts are required, because every bill sets APAccountId and every
        // payment sets BankAccountId. Returning here happens before any vendor is loaded or any
        // bill is built.
        if (apAccount == null || opCheck == null) return 0;

        // Vendors are loaded into memory first, so the name matches below run as case-sensitive
        // string.Contains in .NET rather than being translated to SQL.
        var vendors = await _context.Set<Vendor>().IgnoreQueryFilters()
            .Where(v => v.CompanyId == company.Id && !v.IsDeleted).ToListAsync();
        // Each named vendor falls back to the first loaded vendor when no company name contains
        // its fragment. With a single vendor, every bill goes to that vendor. These variables can
        // be null only when the list is empty.
        var prismatic = vendors.FirstOrDefault(v => v.CompanyName.Contains("Prismatic")) ?? vendors.FirstOrDefault();
        var columbia  = vendors.FirstOrDefault(v => v.CompanyName.Contains("Columbia"))  ?? vendors.FirstOrDefault();
        var ace       = vendors.FirstOrDefault(v => v.CompanyName.Contains("Ace"))       ?? vendors.FirstOrDefault();
        var fastenal  = vendors.FirstOrDefault(v => v.CompanyName.Contains("Fastenal"))  ?? vendors.FirstOrDefault();
        var generic   = vendors.FirstOrDefault();
        // generic is null only when the company has no vendors, and then all four lookups above
        // are null too, so this single check covers them all. Bills 11 to 14 always use this first
        // vendor.
        if (generic == null) return 0;

        // One captured timestamp anchors every BillDate, DueDate, PaymentDate and CreatedAt.
        // Offsets such as AddDays(-90) and AddDays(-60) therefore stay exactly 30 days apart, and
        // both prefixes use the same month even if the run crosses midnight.
        var now = DateTime.UtcNow;
        // Both prefixes are built once from the two-digit year and zero-padded month; the local
        // function appends a three-digit sequence to each.
        string prefix  = $"BILL-{now:yy}{now.Month:D2}-";
        string pmtPfx  = $"BPMT-{now:yy}{now.Month:D2}-";
        // seeded, billSeq and pmtSeq are captured by CreateBillWithNumberAsync and changed inside
        // it, so each call sees the values left by the calls before it.
        int seeded = 0;
        int billSeq = 1, pmtSeq = 1;

        // Bill 1 — Paid ~3 months ago (PowderCoating Prismatic)
        var bill1 = new Bill { VendorInvoiceNumber = "PP-77211", VendorId = (prismatic ?? generic).Id,
            APAccountId = apAccount.Id, BillDate = now.AddDays(-90), DueDate = now.AddDays(-60),
            Status = BillStatus.Paid, Terms = "Net 30", Memo = "Quarterly powder restock — month 1",
            SubTotal = 1145.00m, Total = 1145.00m, AmountPaid = 1145.00m, CreatedAt = now.AddDays(-90) };
        // Line amounts are literals, not computed. Each equals Quantity times UnitPrice (2 ×
        // 178.00 = 356.00), and the four lines sum to the header: 356.00 + 330.00 + 289.00 +
        // 170.00 = 1145.00. When editing a line, update SubTotal, Total, AmountPaid and the
        // payment Amount to match.
        bill1.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Matte Black Powder — 50 lbs",  Quantity = 2, UnitPrice = 178.00m, Amount = 356.00m,  DisplayOrder = 1 });
        bill1.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Gloss White Powder — 50 lbs",  Quantity = 2, UnitPrice = 165.00m, Amount = 330.00m,  DisplayOrder = 2 });
        bill1.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Satin Silver Powder — 25 lbs", Quantity = 2, UnitPrice = 144.50m, Amount = 289.00m,  DisplayOrder = 3 });
        bill1.LineItems.Add(new BillLineItem { AccountId = sup?.Id,  Description = "Masking Tape & Plugs Kit",                 Quantity = 1, UnitPrice = 170.00m, Amount = 170.00m, DisplayOrder = 4 });
        // For a paid bill, the payment Amount equals Total and PaymentDate equals DueDate,
        // consistent with Status Paid and AmountPaid. As the first call, this bill takes bill
        // sequence 001 and payment sequence 001.
        await CreateBillWithNumberAsync(bill1,
            new() { VendorId = (prismatic ?? generic).Id, BankAccountId = opCheck.Id, PaymentDate = now.AddDays(-60), Amount = 1145.00m, PaymentMethod = PaymentMethod.BankTransferACH, Memo = "PP-77211 — paid in full" });

        // Bill 2 — Paid ~1.5 months ago (PowderCoating Columbia)
        var bill2 = new Bill { VendorInvoiceNumber = "CC-4401", VendorId = (columbia ?? generic).Id,
            APAccountId = apAccount.Id, BillDate = now.AddDays(-65), DueDate = now.AddDays(-35),
            Status = BillStatus.Paid, Terms = "Net 30", Memo = "Specialty metallic & candy colors",
            SubTotal = 986.00m, Total = 986.00m, AmountPaid = 986.00m, CreatedAt = now.AddDays(-65) };
        // 3 × 145.00 = 435.00; adding 336.00, 150.50 and 64.50 gives 986.00, which is both the
        // SubTotal and the payment Amount.
        bill2.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Candy Red Metallic — 10 lbs",    Quantity = 3, UnitPrice = 145.00m, Amount = 435.00m,  DisplayOrder = 1 });
        bill2.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Chrome Effect Powder — 10 lbs",  Quantity = 2, UnitPrice = 168.00m, Amount = 336.00m,  DisplayOrder = 2 });
        bill2.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Hammertone Bronze — 10 lbs",     Quantity = 1, UnitPrice = 150.50m, Amount = 150.50m,  DisplayOrder = 3 });
        bill2.LineItems.Add(new BillLineItem { AccountId = sup?.Id,  Description = "Ground Straps & Hooks",          Quantity = 1, UnitPrice = 64.50m,  Amount = 64.50m,   DisplayOrder = 4 });
        await CreateBillWithNumberAsync(bill2,
            new() { VendorId = (columbia ?? generic).Id, BankAccountId = opCheck.Id, PaymentDate = now.AddDays(-35), Amount = 986.00m, PaymentMethod = PaymentMethod.BankTransferACH, Memo = "CC-4401 — paid in full" });

        // Bill 3 — Paid ~1 month ago (PowderCoating Prismatic)
        var bill3 = new Bill { VendorInvoiceNumber = "PP-83440", VendorId = (prismatic ?? generic).Id,
            APAccountId = apAccount.Id, BillDate = now.AddDays(-45), DueDate = now.AddDays(-15),
            Status = BillStatus.Paid, Terms = "Net 30", Memo = "Monthly powder restock",
            SubTotal = 892.50m, Total = 892.50m, AmountPaid = 892.50m, CreatedAt = now.AddDays(-45) };
        // 5 × 89.00 = 445.00; with 346.00 and 101.50 the lines total 892.50.
        bill3.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Matte Black Powder — 25 lbs", Quantity = 5, UnitPrice = 89.00m, Amount = 445.00m,  DisplayOrder = 1 });
        bill3.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Gloss White Powder — 25 lbs", Quantity = 4, UnitPrice = 86.50m, Amount = 346.00m,  DisplayOrder = 2 });
        bill3.LineItems.Add(new BillLineItem { AccountId = sup?.Id,  Description = "Masking Plugs Assortment",                Quantity = 1, UnitPrice = 101.50m, Amount = 101.50m, DisplayOrder = 3 });
        await CreateBillWithNumberAsync(bill3,
            new() { VendorId = (prismatic ?? generic).Id, BankAccountId = opCheck.Id, PaymentDate = now.AddDays(-15), Amount = 892.50m, PaymentMethod = PaymentMethod.BankTransferACH, Memo = "PP-83440 — paid in full" });

        // Bill 4 — Open current (PowderCoating Prismatic)
        var bill4 = new Bill { VendorInvoiceNumber = "PP-88530", VendorId = (prismatic ?? generic).Id,
            APAccountId = apAccount.Id, BillDate = now.AddDays(-8), DueDate = now.AddDays(22),
            Status = BillStatus.Open, Terms = "Net 30", Memo = "Current month powder order",
            SubTotal = 1050.00m, Total = 1050.00m, AmountPaid = 0, CreatedAt = now.AddDays(-8) };
        // 534.00 + 264.00 + 252.00 = 1050.00. The bill stays Open with AmountPaid 0, and its
        // DueDate is 22 days ahead, so it is not yet overdue.
        bill4.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Matte Black Powder — 25 lbs", Quantity = 6,  UnitPrice = 89.00m, Amount = 534.00m, DisplayOrder = 1 });
        bill4.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Gloss Red Powder — 10 lbs",   Quantity = 2,  UnitPrice = 132.00m, Amount = 264.00m, DisplayOrder = 2 });
        bill4.LineItems.Add(new BillLineItem { AccountId = sup?.Id,  Description = "Hanging Racks (10-pack)",                 Quantity = 2,  UnitPrice = 126.00m, Amount = 252.00m, DisplayOrder = 3 });
        // A null payment skips the payment-number branch, so this bill advances only the bill
        // counter.
        await CreateBillWithNumberAsync(bill4, null);

        // Bill 5 — Open overdue (PowderCoating Columbia)
        var bill5 = new Bill { VendorInvoiceNumber = "CC-5509", VendorId = (columbia ?? generic).Id,
            APAccountId = apAccount.Id, BillDate = now.AddDays(-50), DueDate = now.AddDays(-5),
            Status = BillStatus.Open, Terms = "Net 45", Memo = "Specialty colors — overdue",
            SubTotal = 1240.00m, Total = 1240.00m, AmountPaid = 0, CreatedAt = now.AddDays(-50) };
        // DueDate is 45 days after BillDate, matching Net 45, and lies 5 days in the past, so this
        // open bill counts as overdue. Lines: 435.00 + 504.00 + 301.00 = 1240.00.
        bill5.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Candy Red Metallic — 10 lbs",   Quantity = 3, UnitPrice = 145.00m, Amount = 435.00m, DisplayOrder = 1 });
        bill5.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Chrome Effect — 10 lbs",        Quantity = 3, UnitPrice = 168.00m, Amount = 504.00m, DisplayOrder = 2 });
        bill5.LineItems.Add(new BillLineItem { AccountId = cogs?.Id, Description = "Hammertone Bronze — 10 lbs",     Quantity = 2, UnitPrice = 150.50m, Amount = 301.00m, DisplayOrder = 3 });
        await CreateBillWithNumberAsync(bill5, null);

        // ─── Fastenal (sup supplies) ─────────────────────────────────────────────

        // Bill 6 — Paid ~2.3 months ago (3 line items, inline payment)
        var bill6 = new Bill { VendorInvoiceNumber = "FST-18822", VendorId = (fastenal ?? generic).Id,
            APAccountId = apAccount.Id, BillDate = now.AddDays(-85), DueDate = now.AddDays(-55),
            Status = BillStatus.Paid, Terms = "Net 30", Memo = "Hardware & consumables restock",
            SubTotal = 412.50m, Total = 412.50m, AmountPaid = 412.50m, CreatedAt = now.AddDays(-85) };
        // 2 × 89.75 = 179.50; with 120.00 and 113.00 the lines total 412.50. All three lines post
        // to the account held in sup.
        bill6.LineItems.Add(new BillLineItem { AccountId = sup?.Id, Description = "J-Hook Hangers Assortment",    Quantity = 2, UnitPrice = 89.75m,  Amount = 179.50m, DisplayOrder = 1 });
        bill6.LineItems.Add(new BillLineItem { AccountId = sup?.Id, Description = "Masking Caps — Mixed (100-pack)",Quantity = 2, UnitPrice = 60.00m, Amount = 120.00m,  DisplayOrder = 2 });
        bill6.LineItems.Add(new BillLineItem { AccountId = sup?.Id, Description = "Wire Brushes & Abrasives",       Quantity = 1, UnitPrice = 113.00m, Amount = 113.00m,  DisplayOrder = 3 });
        // Check payments also set CheckNumber; the ACH payments above leave it unset.
        await CreateBillWithNumberAsync(bill6,
            new() { VendorId = (fastenal ?? generic).Id, BankAccountId = opCheck.Id, PaymentDate = now.AddDays(-55), Amount = 412.50m, PaymentMethod = PaymentMethod.Check, CheckNumber = "1082", Memo = "FST-18822 — paid in full" });

        // Bill 7 — Paid ~1.3 months ago (3 line items, inline payment)
        var bill7 = new Bill { VendorInvoiceNumber = "FST-20041", VendorId = (fastenal ?? generic).Id,
            APAccountId = apAccount.Id, BillDate = now.AddDays(-40), DueDate = now.AddDays(-10),
            Status = BillStatus.Paid, Terms = "Net 30", Memo = "Monthly hardware restock",
            SubTotal = 298.00m, Total = 298.00m, AmountPaid = 298.00m, CreatedAt = now.AddDays(-40) };
        // 149.00 + 120.00 + 29.00 = 298.00, matching SubTotal, AmountPaid and the payment below.
        bill7.LineItems.Add(new BillLineItem { AccountId = sup?.Id, Description = "Sandpaper & Abrasive Pads (assorted)", Quantity = 2, UnitPrice = 74.50m, Amount = 149.00m, DisplayOrder = 1 });
        bill7.LineItems.Add(new BillLineItem { AccountId = sup?.Id, Description = "Masking Caps — Small (100-pack)",           Quantity = 2, UnitPrice = 60.00m, Amount = 120.00m, DisplayOrder = 2 });
        bill7.LineItems.Add(new BillLineItem { AccountId = sup?.Id, Description = "Safety Gloves (12-pair pack)",                Quantity = 1, UnitPrice = 29.00m, Amount = 29.00m,  DisplayOrder = 3 });
        await CreateBillWithNumberAsync(bill7,
            new() { VendorId = (fastenal ?? generic).Id, BankAccountId = opCheck.Id, PaymentDate = now.AddDays(-10), Amount = 298.00m, PaymentMethod = PaymentMethod.Check, CheckNumber = "1086", Memo = "FST-20041 — paid in full" });

        // Bill 8 — Open current (2 line items, no payment)
        var bill8 = new Bill { VendorInvoiceNumber = "FST-20441", VendorId = (fastenal ?? generic).Id,
            APAccountId = apAccount.Id, BillDate = now.AddDays(-7), DueDate = now.AddDays(23),
            Status = BillStatus.Open, Terms = "Net 30", Memo = "Monthly hardware & fastener restock",
            SubTotal = 318.75m, Total = 318.75m, AmountPaid = 0, CreatedAt = now.AddDays(-7) };
        // 198.75 + 120.00 = 318.75. The bill is left Open with no payment.
        bill8.LineItems.Add(new BillLineItem { AccountId = sup?.Id, Description = "Hanging Racks & J-Hooks",        Quantity = 1, UnitPrice = 198.75m, Amount = 198.75m, DisplayOrder = 1 });
        bill8.LineItems.Add(new BillLineItem { AccountId = sup?.Id, Description = "Masking Caps — Mixed (100-pack)", Quantity = 2, UnitPrice = 60.00m, Amount = 120.00m, DisplayOrder = 2 });
        await CreateBillWithNumberAsync(bill8, null);

        // ─── Ace (equipment parts) ───────────────────────────────────────────────

        // Bill 9 — Paid ~2.7 months ago (2 line items, inline payment)
        var bill9 = new Bill { VendorInvoiceNumber = "ACE-6901", VendorId = (ace ?? generic).Id,
            APAccountId = apAccount.Id, BillDate = now.AddDays(-80), DueDate = now.AddDays(-50),
            Status = BillStatus.Paid, Terms = "Net 30", Memo = "Sandblaster nozzle & cabinet seal replacement",
            SubTotal = 310.00m, Total = 310.00m, AmountPaid = 310.00m, CreatedAt = now.AddDays(-80) };
        // 170.00 + 140.00 = 310.00; both lines post to the account found by number 6100, which is
        // held in equip.
        bill9.LineItems.Add(new BillLineItem { AccountId = equip?.Id, Description = "Blast Nozzle Tungsten — 3/8\"",  Quantity = 2, UnitPrice = 85.00m,  Amount = 170.00m, DisplayOrder = 1 });
        bill9.LineItems.Add(new BillLineItem { AccountId = equip?.Id, Description = "Cabinet Door Seal Kit",            Quantity = 1, UnitPrice = 140.00m, Amount = 140.00m, DisplayOrder = 2 });
        await CreateBillWithNumberAsync(bill9,
            new() { VendorId = (ace ?? generic).Id, BankAccountId = opCheck.Id, PaymentDate = now.AddDays(-50), Amount = 310.00m, PaymentMethod = PaymentMethod.Check, CheckNumber = "1079", Memo = "ACE-6901 — sandblaster parts" });

        // Bill 10 — Partial current (2 line items, partial payment)
        var bill10 = new Bill { VendorInvoiceNumber = "ACE-7714", VendorId = (ace ?? generic).Id,
            APAccountId = apAccount.Id, BillDate = now.AddDays(-20), DueDate = now.AddDays(10),
            Status = BillStatus.PartiallyPaid, Terms = "Net 30", Memo = "Oven heating element + shop supplies",
            SubTotal = 540.00m, Total = 540.00m, AmountPaid = 200.00m, CreatedAt = now.AddDays(-20) };
        // The lines total 385.00 + 155.00 = 540.00 against a 200.00 payment, leaving 340.00 owed.
        // That is why Status is PartiallyPaid and AmountPaid is 200.00 rather than Total.
        bill10.LineItems.Add(new BillLineItem { AccountId = equip?.Id, Description = "Oven Heating Element — 240V 5000W", Quantity = 1, UnitPrice = 385.00m, Amount = 385.00m, DisplayOrder = 1 });
        bill10.LineItems.Add(new BillLineItem { AccountId = sup?.Id,  Description = "Shop Supplies — Wire Brushes, Sandpaper",    Quantity = 1, UnitPrice = 155.00m, Amount = 155.00m, DisplayOrder = 2 });
        // A partial payment still takes a payment number, as any non-null payment does. Its
        // PaymentDate is 10 days before the DueDate.
        await CreateBillWithNumberAsync(bill10,
            new() { VendorId = (ace ?? generic).Id, BankAccountId = opCheck.Id, PaymentDate = now.AddDays(-10), Amount = 200.00m, PaymentMethod = PaymentMethod.Check, CheckNumber = "1087", Memo = "ACE-7714 — partial payment" });

        // ─── Commercial Electric (utilities) ─────────────────────────────────────

        // Bill 11 — Paid 3 months ago
        var bill11 = new Bill { VendorInvoiceNumber = "ELEC-2024-01", VendorId = generic.Id, APAccountId = apAccount.Id,
            BillDate = now.AddDays(-90), DueDate = now.AddDays(-75), Status = BillStatus.Paid,
            Terms = "Due on Receipt", Memo = "Electric — 3 months ago",
            SubTotal = 592.10m, Total = 592.10m, AmountPaid = 592.10m, CreatedAt = now.AddDays(-90) };
        // On a single-line bill, UnitPrice, Amount, SubTotal and Total are all the same figure,
        // and so is AmountPaid when the bill is paid.
        bill11.LineItems.Add(new BillLineItem { AccountId = utilities?.Id, Description = "Commercial Electric — monthly usage", Quantity = 1, UnitPrice = 592.10m, Amount = 592.10m, DisplayOrder = 1 });
        // The bill and its payment both use generic.Id, so the vendor on the payment matches the
        // vendor on the bill.
        await CreateBillWithNumberAsync(bill11,
            new() { VendorId = generic.Id, BankAccountId = opCheck.Id, PaymentDate = now.AddDays(-75), Amount = 592.10m, PaymentMethod = PaymentMethod.BankTransferACH, Memo = "Electric bill — auto pay" });

        // Bill 12 — Paid 2 months ago
        var bill12 = new Bill { VendorInvoiceNumber = "ELEC-2024-02", VendorId = generic.Id, APAccountId = apAccount.Id,
            BillDate = now.AddDays(-60), DueDate = now.AddDays(-45), Status = BillStatus.Paid,
            Terms = "Due on Receipt", Memo = "Electric — 2 months ago",
            SubTotal = 618.42m, Total = 618.42m, AmountPaid = 618.42m, CreatedAt = now.AddDays(-60) };
        bill12.LineItems.Add(new BillLineItem { AccountId = utilities?.Id, Description = "Commercial Electric — monthly usage", Quantity = 1, UnitPrice = 618.42m, Amount = 618.42m, DisplayOrder = 1 });
        await CreateBillWithNumberAsync(bill12,
            new() { VendorId = generic.Id, BankAccountId = opCheck.Id, PaymentDate = now.AddDays(-45), Amount = 618.42m, PaymentMethod = PaymentMethod.BankTransferACH, Memo = "Electric bill — auto pay" });

        // Bill 13 — Paid 1 month ago
        var bill13 = new Bill { VendorInvoiceNumber = "ELEC-2024-03", VendorId = generic.Id, APAccountId = apAccount.Id,
            BillDate = now.AddDays(-30), DueDate = now.AddDays(-15), Status = BillStatus.Paid,
            Terms = "Due on Receipt", Memo = "Electric — last month",
            SubTotal = 574.88m, Total = 574.88m, AmountPaid = 574.88m, CreatedAt = now.AddDays(-30) };
        bill13.LineItems.Add(new BillLineItem { AccountId = utilities?.Id, Description = "Commercial Electric — monthly usage", Quantity = 1, UnitPrice = 574.88m, Amount = 574.88m, DisplayOrder = 1 });
        await CreateBillWithNumberAsync(bill13,
            new() { VendorId = generic.Id, BankAccountId = opCheck.Id, PaymentDate = now.AddDays(-15), Amount = 574.88m, PaymentMethod = PaymentMethod.BankTransferACH, Memo = "Electric bill — auto pay" });

        // Bill 14 — Open current (unpaid)
        var bill14 = new Bill { VendorInvoiceNumber = "ELEC-2024-04", VendorId = generic.Id, APAccountId = apAccount.Id,
            BillDate = now.AddDays(-2), DueDate = now.AddDays(15), Status = BillStatus.Open,
            Terms = "Due on Receipt", Memo = "Electric — current month",
            SubTotal = 601.30m, Total = 601.30m, AmountPaid = 0, CreatedAt = now.AddDays(-2) };
        // The line amount equals the header total, and the bill is passed with no payment, so it
        // stays Open with AmountPaid 0.
        bill14.LineItems.Add(new BillLineItem { AccountId = utilities?.Id, Description = "Commercial Electric — monthly usage", Quantity = 1, UnitPrice = 601.30m, Amount = 601.30m, DisplayOrder = 1 });
        await CreateBillWithNumberAsync(bill14, null);

        // This local function is declared after the calls that use it, which C# allows. It closes
        // over the prefixes, both counters, seeded and company. Every caller discards the Bill it
        // returns.
        async Task<Bill> CreateBillWithNumberAsync(Bill bill, BillPayment? payment)
        {
            // D3 zero-pads the counter, so billSeq 7 appends 007 and the fourteen bills receive
            // 001 through 014. A value above 999 would simply print four digits.
            bill.BillNumber = $"{prefix}{billSeq:D3}";
            billSeq++;

            if (payment != null)
            {
                // Only bills that come with a payment take a payment number, so payment numbers
                // are dense across paid bills only. Bills 4 and 5 are unpaid and consume none, which
                // makes the fourth bill with a payment (bill 6) BPMT-2503-004 rather than 006.
                payment.PaymentNumber = $"{pmtPfx}{pmtSeq:D3}";
                pmtSeq++;
            }

            // A new BillService is built for each bill, over the same _context and the current
            // tenant's company settings.
            var billService = new BillService(_context, TenantContext.CompanySettings, null!);
            // Each call is awaited before the next starts, which keeps work on the shared
            // DbContext sequential; EF Core does not support concurrent operations on one context.
            var created = await billService.CreateBillAsync(bill, payment, company.Id);
            // seeded goes up only after CreateBillAsync returns. An exception from that call is
            // not caught here, so it propagates out of SeedTestDataAsync and no count is returned.
            seeded++;
            return created;
        }

        return seeded;
    }
}
