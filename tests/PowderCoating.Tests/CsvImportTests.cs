/*
 * Checks the CSV import service end to end through the shared app fixture. Each test writes CSV
 * text, runs one import method through ImportAsync, and then checks the result counts, the exact
 * error and warning messages and the rows written. Every test in the class uses one company and
 * user, which ShopAsync creates lazily and seeds once, so rows from one test are visible to the
 * others. Tests keep their data apart with distinct emails, SKUs, names and number prefixes, and
 * they filter RowsAsync by them. AddAsync and RowsAsync go straight to the database to set up
 * fixtures and read results back. Most tests import twice, and the second pass checks updates by
 * the row's key.
 */
using System.Linq.Expressions;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Application.DTOs.Import;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;

namespace PowderCoating.Tests;

/// <summary>
/// CSV templates and imports, run by a user of a company of this class's own whose
/// lookups (statuses, priorities, types, categories, prep services, chart of accounts) are seeded.
/// </summary>
[Collection(AppCollection.Name)]
public class CsvImportTests(AppFixture app)
{
    /// <summary>
    /// One signature for every service import method, so the template table and each test can pass
    /// them the same way; a lambda can close over extra arguments, such as the revenue account id
    /// passed to the catalog import.
    /// </summary>
    private delegate Task<CsvImportResultDto> Import(ICsvImportService service, Stream csv, int companyId);

    /// <summary>
    /// Guards the lazy creation of _shop so that two tests starting at the same moment cannot each
    /// create a company.
    /// </summary>
    private static readonly object ShopLock = new();
    /// <summary>
    /// Static, so it is shared by every instance of this class, and xUnit builds a new instance for
    /// each test. It caches the Task rather than its result, so concurrent callers await the same
    /// creation. If creation fails, that faulted task stays cached.
    /// </summary>
    private static Task<(Company Company, string Email)>? _shop;

    [Fact]
    public async Task Templates_HeaderAndSampleRows_AreReadBackByTheirImports()
    {
        // Every sample row below must import cleanly, and quote, job and appointment rows fail
        // when their customer email is unknown, so a customer with this email must exist first.
        await AddAsync(new Customer { Email = "customer@example.com", CompanyName = "Template Customer" });
        (Func<ICsvImportService, byte[]> Template, Type Dto, Import Import)[] templates =
        [
            (s => s.GenerateVendorTemplate(), typeof(VendorImportDto), (s, f, c) => s.ImportVendorsAsync(f, c)),
            (s => s.GenerateCustomerTemplate(), typeof(CustomerImportDto), (s, f, c) => s.ImportCustomersAsync(f, c)),
            (s => s.GenerateCatalogItemTemplate(), typeof(CatalogItemImportDto), (s, f, c) => s.ImportCatalogItemsAsync(f, c)),
            (s => s.GenerateInventoryItemTemplate(), typeof(InventoryItemImportDto), (s, f, c) => s.ImportInventoryItemsAsync(f, c)),
            (s => s.GenerateQuoteTemplate(), typeof(QuoteImportDto), (s, f, c) => s.ImportQuotesAsync(f, c)),
            (s => s.GenerateJobTemplate(), typeof(JobImportDto), (s, f, c) => s.ImportJobsAsync(f, c)),
            (s => s.GenerateAppointmentTemplate(), typeof(AppointmentImportDto), (s, f, c) => s.ImportAppointmentsAsync(f, c)),
            (s => s.GenerateEquipmentTemplate(), typeof(EquipmentImportDto), (s, f, c) => s.ImportEquipmentAsync(f, c)),
            (s => s.GenerateMaintenanceTemplate(), typeof(MaintenanceImportDto), (s, f, c) => s.ImportMaintenanceAsync(f, c)),
            (s => s.GenerateShopWorkerTemplate(), typeof(ShopWorkerImportDto), (s, f, c) => s.ImportShopWorkersAsync(f, c)),
            (s => s.GeneratePrepServiceTemplate(), typeof(PrepServiceImportDto), (s, f, c) => s.ImportPrepServicesAsync(f, c)),
            (s => s.GenerateExpenseTemplate(), typeof(ExpenseImportDto), (s, f, c) => s.ImportExpensesAsync(f, c)),
            (s => s.GenerateChartOfAccountsTemplate(), typeof(ChartOfAccountsImportDto), (s, f, c) => s.ImportChartOfAccountsAsync(f, c)),
        ];

        // Templates are imported in table order, so equipment sample rows are already saved when
        // the maintenance template runs; maintenance rows fail for unknown equipment names.
        foreach (var (template, dto, import) in templates)
        {
            string csv;
            // The template is produced in a scope with a null email, while imports run as the
            // company's user. Each template gets its own scope, which is disposed before the
            // import.
            await using (var scope = app.RequestScope(null))
                csv = Encoding.UTF8.GetString(template(scope.ServiceProvider.GetRequiredService<ICsvImportService>()));
            // Splitting on CRLF and dropping empty entries means a trailing line break does not
            // count as a row. Example: a header plus two sample rows gives three lines, so two
            // rows are expected to import.
            var lines = csv.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            // The header must be the DTO's property names, comma-joined in the order reflection
            // returns them.
            Assert.Equal(string.Join(",", dto.GetProperties().Select(p => p.Name)), lines[0]);

            // The generated text is imported unchanged. The failure message names the DTO and
            // lists the errors, so a broken template can be identified within the loop.
            var result = await ImportAsync(csv, import);
            Assert.True(result.Success && result.Errors.Count == 0 && result.SuccessCount == lines.Length - 1,
                $"{dto.Name}: {result.SuccessCount}/{lines.Length - 1} {string.Join(" | ", result.Errors)}");
        }
    }

    [Fact]
    public async Task Customers_InsertWithTier_RowChecks_DuplicateEmail_ThenUpdateByEmail()
    {
        // The tier is named "Gold" but the CSV writes "gold", so tier lookup must ignore case.
        var gold = await AddAsync(new PricingTier { TierName = "Gold" });
        // A soft-deleted customer still blocks its email: row 6 must be skipped with a warning
        // rather than inserted.
        await AddAsync(new Customer { Email = "dee@gone.example", IsDeleted = true });
        // Row numbers in the messages count data rows from 1. Row 4's bob is not a duplicate of
        // row 3's bob because row 3 failed, so only rows that pass validation take part in the
        // duplicate check. Row 5 duplicates row 1 regardless of case.
        var first = await ImportAsync("""
            Email,CustomerType,CompanyName,PricingTierCode,City,Country,Phone
            ann@cust.example,Commercial,Ann Co,gold,Springfield,,555-0100
            ,Commercial,No Email Co,,
            bob@cust.example,,No Type Co,,
            bob@cust.example,Residential,Bob,Platinum,Shelbyville
            ANN@cust.example,Residential,Ann Again,,
            dee@gone.example,Residential,Dee,,
            """, (s, f, c) => s.ImportCustomersAsync(f, c));
        // Six data rows: rows 1 and 4 insert, rows 2 and 3 are errors, and rows 5 and 6 are
        // skipped as warnings and counted as neither.
        Assert.Equal((6, 2, 2), (first.TotalRows, first.SuccessCount, first.ErrorCount));
        Assert.Equal(["Row 2: Email is required.", "Row 3: CustomerType is required."], first.Errors);
        Assert.Contains(first.Warnings, w => w.StartsWith("Row 4: Pricing tier 'Platinum' not found."));
        Assert.Contains(first.Warnings, w => w.StartsWith("Row 5: Skipping duplicate email ANN@cust.example"));
        Assert.Contains("Row 6: Skipping duplicate customer email dee@gone.example (already exists in database).", first.Warnings);

        // Second pass: the mixed-case email matches ann case-insensitively and updates her, while
        // carl is new and is inserted.
        var second = await ImportAsync("""
            Email,CustomerType,City,Phone
            Ann@Cust.Example,Residential,Capital City,
            carl@cust.example,Commercial,Ogdenville
            """, (s, f, c) => s.ImportCustomersAsync(f, c));
        // The only warning is the update notice; an update still counts as a success.
        Assert.Equal((2, 1), (second.SuccessCount, second.WarningCount));
        Assert.Contains("Row 1: Updated existing customer Ann@Cust.Example.", second.Warnings);
        var customers = await RowsAsync<Customer>(c => c.Email!.EndsWith("@cust.example"));
        // Rows are ordered by Id, so this is insert order. Ann keeps the lowercase email from her
        // first insert and is not renamed to the update's spelling.
        Assert.Equal(["ann@cust.example", "bob@cust.example", "carl@cust.example"], customers.Select(c => c.Email));
        // The update replaces City and sets IsCommercial from Residential. CompanyName and the
        // tier survive because their columns are absent, and Phone survives even though its cell
        // is empty. The blank Country from the first insert was stored as "USA".
        Assert.Equal(("Ann Co", "Capital City", false, (int?)gold.Id, "USA", "555-0100"),
            (customers[0].CompanyName, customers[0].City, customers[0].IsCommercial, customers[0].PricingTierId, customers[0].Country, customers[0].Phone));
        Assert.Null(customers[1].PricingTierId);
    }

    [Fact]
    public async Task CatalogItems_InsertWithCategoryTree_RowChecks_DuplicateSku_ThenUpdateBySku()
    {
        var revenue = (await RowsAsync<Account>(a => a.AccountNumber == "4100")).Single();
        // "CsvAutos/CsvWheels" and "CsvAutos / CsvWheels" must resolve to the same two categories,
        // so spaces around the slash are trimmed and an existing path is reused rather than
        // created twice. "cat-a" duplicates "CAT-A" without regard to case.
        var first = await ImportAsync("""
            SKU,ItemName,CategoryPath,ApproximateArea
            CAT-A,Wheel,CsvAutos/CsvWheels,4.5
            CAT-B,Rim,CsvAutos / CsvWheels,2
            ,No Sku,,
            CAT-C,,,
            cat-a,Wheel again,,
            """, (s, f, c) => s.ImportCatalogItemsAsync(f, c, revenue.Id));
        Assert.Equal((5, 2, 1), (first.TotalRows, first.SuccessCount, first.ErrorCount));
        Assert.Equal(["Row 3: SKU is required.", "Row 4: ItemName is required."], first.Errors);
        Assert.Contains(first.Warnings, w => w.StartsWith("Row 5: Skipping duplicate SKU cat-a"));
        var categories = await RowsAsync<CatalogCategory>(c => c.Name.StartsWith("Csv"));
        // The root category has no parent, and the child points at the root. Only two Csv
        // categories exist, even though two rows named the path.
        Assert.Equal([("CsvAutos", null), ("CsvWheels", (int?)categories[0].Id)], categories.Select(c => (c.Name, c.ParentCategoryId)));

        // The update row matches "CAT-A" from "Cat-A". BasePrice feeds DefaultPrice.
        var second = await ImportAsync("""
            SKU,ItemName,BasePrice
            Cat-A,Wheel 17in,99
            """, (s, f, c) => s.ImportCatalogItemsAsync(f, c));
        Assert.Equal((1, 1), (second.SuccessCount, second.WarningCount));
        var items = await RowsAsync<CatalogItem>(i => i.SKU.StartsWith("CAT-"));
        // The updated item loses its category and area because those columns are absent, while the
        // revenue account is kept. Rim keeps the values from its own insert.
        Assert.Equal([("Wheel 17in", null, 99m, null, revenue.Id), ("Rim", categories[1].Id, 0m, 2m, revenue.Id)],
            items.Select(i => (i.Name, i.CategoryId, i.DefaultPrice, i.ApproximateArea, i.RevenueAccountId)));
    }

    [Fact]
    public async Task InventoryItems_InsertWithAliasOrNewCategory_SkipExistingAndDuplicates_RestoreDeleted()
    {
        // The vendor is stored as "Inv Supply" and named "inv supply" in the CSV, so the vendor
        // match ignores case.
        var vendor = await AddAsync(new Vendor { CompanyName = "Inv Supply" });
        // "Powders" must map onto the POWDER lookup with category "Powder", and "Paint Booth" onto
        // PAINT_BOOTH. INV-D has no category. A blank UnitOfMeasure becomes "units".
        var first = await ImportAsync("""
            SKU,ItemName,CategoryName,VendorName,UnitOfMeasure
            INV-A,Black,Powders,inv supply,
            INV-B,Booth Filter,Paint Booth,Nobody Inc,
            ,No Sku,,
            INV-C,,,
            inv-a,Black dup,,
            INV-D,Plain,,,
            """, (s, f, c) => s.ImportInventoryItemsAsync(f, c));
        // Successes are INV-A, INV-B and INV-D. Rows 3 and 4 are errors. The duplicate "inv-a" in
        // row 5 is the one skipped row.
        Assert.Equal((3, 2, 1), (first.SuccessCount, first.ErrorCount, first.SkippedCount));
        Assert.Equal(["Row 3: SKU is required.", "Row 4: ItemName is required."], first.Errors);
        // An unknown vendor only warns: INV-B is still saved, with no primary vendor.
        Assert.Contains(first.Warnings, w => w.StartsWith("Row 2: Vendor 'Nobody Inc' not found."));
        Assert.Contains("Row 5: Duplicate SKU 'inv-a' found in import file. Skipping.", first.Warnings);
        var items = await RowsAsync<InventoryItem>(i => i.SKU.StartsWith("INV-"));
        var categories = await RowsAsync<InventoryCategoryLookup>();
        // INV-D has no category lookup (null code) and falls back to the "General" category text.
        Assert.Equal([("POWDER", "Powder", (int?)vendor.Id, "units"), ("PAINT_BOOTH", "Paint Booth", null, "units"), (null, "General", null, "units")],
            items.Select(i => (categories.SingleOrDefault(c => c.Id == i.InventoryCategoryId)?.CategoryCode, i.Category, i.PrimaryVendorId, i.UnitOfMeasure)));

        // INV-A is soft-deleted directly in the database, bypassing the service, to set up the
        // restore case. db.Update attaches the detached entity and marks it modified.
        await using (var db = app.RawContext())
        {
            items[0].IsDeleted = true;
            db.Update(items[0]);
            await db.SaveChangesAsync();
        }
        // " INV-A " is padded with spaces, so SKU matching trims them; the warning quotes the SKU
        // as written. An existing live SKU is skipped rather than updated, so this import never
        // updates live items.
        var second = await ImportAsync("""
            SKU,ItemName,QuantityInStock
             INV-A ,Black restored,5
            INV-B,Booth again,1
            """, (s, f, c) => s.ImportInventoryItemsAsync(f, c));
        Assert.Equal((1, 1), (second.SuccessCount, second.SkippedCount));
        Assert.Contains("Row 1: SKU ' INV-A ' was previously deleted — item restored and updated.", second.Warnings);
        Assert.Contains("Row 2: Inventory item with SKU 'INV-B' already exists. Skipping.", second.Warnings);
        var restored = (await RowsAsync<InventoryItem>(i => i.Id == items[0].Id)).Single();
        // Restoring clears IsDeleted and applies the row's values. QuantityInStock feeds
        // QuantityOnHand.
        Assert.Equal((false, "Black restored", 5m), (restored.IsDeleted, restored.Name, restored.QuantityOnHand));
    }

    [Fact]
    public async Task Quotes_InsertWithNextFreeNumbers_CustomerVendorStatusChecks_ThenUpdateByNumber()
    {
        var customer = await AddAsync(new Customer { Email = "qa@quote.example" });
        var vendor = await AddAsync(new Vendor { CompanyName = "Quote Vendor" });
        var statuses = await RowsAsync<QuoteStatusLookup>();
        // Maps a status code to the company's seeded status id, so expected values can be written
        // as codes.
        int Status(string code) => statuses.Single(s => s.StatusCode == code).Id;
        // Generated quote numbers use the current UTC year and month, so expected numbers are
        // built from the same prefix.
        var prefix = $"QT-{DateTime.UtcNow:yyMM}-";
        // A soft-deleted quote still holds its number under the unique index.
        await AddAsync(new Quote { QuoteNumber = prefix + "0500", CustomerId = customer.Id, QuoteStatusId = Status("DRAFT"), IsDeleted = true });

        // Rows 1 to 3 get numbers 0501, 0502 and 0503, one more than the 0500 held by the deleted
        // quote. Even row 3's own number is replaced by the next generated one. A blank status
        // gives Draft silently, while "Weird" gives Draft with a warning.
        var first = await ImportAsync("""
            QuoteNumber,CustomerEmail,VendorName,Status,QuoteDate,Total
            ,qa@quote.example,quote vendor,sent,2026-01-05,100
            ,QA@Quote.example,Nobody,,2026-01-06,200
            QT-9999-0001,qa@quote.example,,Weird,2026-01-07,300
            ,,,,2026-01-08,1
            ,ghost@quote.example,,,2026-01-09,1
            """, (s, f, c) => s.ImportQuotesAsync(f, c));
        Assert.Equal((5, 3), (first.TotalRows, first.SuccessCount));
        // A missing or unknown customer is a row error, but an unknown vendor (row 2) is only a
        // warning, and that row is saved without a vendor.
        Assert.Equal(["Row 4: CustomerEmail is required.", "Row 5: Customer with email 'ghost@quote.example' not found."], first.Errors);
        Assert.Contains(first.Warnings, w => w.StartsWith("Row 2: Vendor with name 'Nobody' not found."));
        Assert.Contains("Row 3: Unknown status 'Weird'. Using 'Draft' as default.", first.Warnings);
        var quotes = await RowsAsync<Quote>(q => q.CustomerId == customer.Id && !q.IsDeleted);
        Assert.Equal([(prefix + "0501", Status("SENT"), vendor.Id, 100m), (prefix + "0502", Status("DRAFT"), null, 200m), (prefix + "0503", Status("DRAFT"), null, 300m)],
            quotes.Select(q => (q.QuoteNumber, q.QuoteStatusId, q.VendorId, q.Total)));

        // The number is written in lower case, so matching an existing quote by number ignores
        // case.
        var second = await ImportAsync($"""
            QuoteNumber,CustomerEmail,Status,QuoteDate,Notes
            {prefix.ToLowerInvariant()}0501,qa@quote.example,approved,2026-02-01,Revised
            """, (s, f, c) => s.ImportQuotesAsync(f, c));
        Assert.Equal((1, 1), (second.SuccessCount, second.WarningCount));
        var updated = (await RowsAsync<Quote>(q => q.Id == quotes[0].Id)).Single();
        // Status, notes and date are replaced. VendorId and Total are kept because their columns
        // are absent. The date parses as midnight.
        Assert.Equal((Status("APPROVED"), "Revised", (int?)vendor.Id, 100m, new DateTime(2026, 2, 1)),
            (updated.QuoteStatusId, updated.Notes, updated.VendorId, updated.Total, updated.QuoteDate));
    }

    [Fact]
    public async Task Jobs_InsertWithNumbersQuoteStatusPriority_RowChecks_ThenUpdateByNumber()
    {
        var customer = await AddAsync(new Customer { Email = "ja@job.example" });
        // The quote needs a status id, so it takes the first seeded quote status in Id order.
        var quote = await AddAsync(new Quote { QuoteNumber = "QT-JOB-LINK", CustomerId = customer.Id, QuoteStatusId = (await RowsAsync<QuoteStatusLookup>())[0].Id });
        var statuses = await RowsAsync<JobStatusLookup>();
        var priorities = await RowsAsync<JobPriorityLookup>();
        // Quote, status and priority are all matched without regard to case ("qt-job-link",
        // "in_oven", "high"). Row 2's unknown quote, status and priority only warn and fall back
        // to no quote, PENDING and NORMAL. An all-blank row stops at the missing customer email.
        var first = await ImportAsync("""
            JobNumber,CustomerEmail,QuoteNumber,Status,Priority,FinalPrice
            ,ja@job.example,qt-job-link,in_oven,high,10
            ,ja@job.example,QT-NONE,Bogus,Bogus,20
            ,,,,,
            ,nobody@job.example,,,,
            """, (s, f, c) => s.ImportJobsAsync(f, c));
        Assert.Equal((4, 2), (first.TotalRows, first.SuccessCount));
        Assert.Equal(["Row 3: CustomerEmail is required.", "Row 4: Customer with email 'nobody@job.example' not found."], first.Errors);
        // Assert.Equal pins the exact list, so row 1 produces no warnings at all.
        Assert.Equal(["Row 2: Quote with number 'QT-NONE' not found.", "Row 2: Unknown status 'Bogus'. Using 'Pending' as default.",
            "Row 2: Unknown priority 'Bogus'. Using 'Normal' as default."], first.Warnings);
        var jobs = await RowsAsync<Job>(j => j.CustomerId == customer.Id);
        Assert.Equal([((int?)quote.Id, "IN_OVEN", "HIGH", 10m), (null, "PENDING", "NORMAL", 20m)], jobs.Select(j => (j.QuoteId,
            statuses.Single(s => s.Id == j.JobStatusId).StatusCode, priorities.Single(p => p.Id == j.JobPriorityId).PriorityCode, j.FinalPrice)));
        // Job numbers follow JOB-yyMM-NNNN, using the current UTC month.
        Assert.All(jobs, j => Assert.Matches($@"^JOB-{DateTime.UtcNow:yyMM}-\d{{4}}$", j.JobNumber));
        // The last four digits of the second job are one more than the first's. Example:
        // JOB-yyMM-0007 followed by JOB-yyMM-0008. So numbers are given in row order within one
        // import.
        Assert.Equal(int.Parse(jobs[0].JobNumber[^4..]) + 1, int.Parse(jobs[1].JobNumber[^4..]));

        var second = await ImportAsync($"""
            JobNumber,CustomerEmail,CustomerPO
            {jobs[0].JobNumber.ToLowerInvariant()},ja@job.example,PO-9
            """, (s, f, c) => s.ImportJobsAsync(f, c));
        Assert.Equal((1, 1), (second.SuccessCount, second.WarningCount));
        var updated = (await RowsAsync<Job>(j => j.Id == jobs[0].Id)).Single();
        // Updating by a lower-cased job number sets CustomerPO and leaves QuoteId and FinalPrice
        // as they were.
        Assert.Equal(("PO-9", (int?)quote.Id, 10m), (updated.CustomerPO, updated.QuoteId, updated.FinalPrice));
    }

    [Fact]
    public async Task Appointments_InsertWithTypeByCodeNameOrDefault_UnknownTypeIsRowError_ThenUpdateByNumber()
    {
        var customer = await AddAsync(new Customer { Email = "ap@appt.example" });
        var types = await RowsAsync<AppointmentTypeLookup>();
        var statuses = await RowsAsync<AppointmentStatusLookup>();
        // Types resolve by code ("pick_up" to PICK_UP) or by name ("customer drop-off" to
        // DROP_OFF). A blank type takes a default. An unknown type fails the row, whereas an
        // unknown status only warns and falls back to Scheduled.
        var first = await ImportAsync("""
            AppointmentNumber,CustomerEmail,AppointmentType,ScheduledStart,ScheduledEnd,Status,Title
            ,ap@appt.example,pick_up,2026-03-01T10:00,2026-03-01T11:00,confirmed,By code
            ,ap@appt.example,customer drop-off,2026-03-02T10:00,2026-03-02T11:00,,By name
            ,ap@appt.example,,2026-03-03T10:00,2026-03-03T11:00,Lost,Default type
            ,ap@appt.example,Teleport,2026-03-04T10:00,2026-03-04T11:00,,Unknown type
            ,,,2026-03-05T10:00,2026-03-05T11:00,,No customer
            """, (s, f, c) => s.ImportAppointmentsAsync(f, c));
        Assert.Equal((5, 3), (first.TotalRows, first.SuccessCount));
        Assert.Equal(["Row 4: Appointment type 'Teleport' not found.", "Row 5: CustomerEmail is required."], first.Errors);
        Assert.Equal(["Row 3: Unknown status 'Lost'. Using 'Scheduled' as default."], first.Warnings);
        var appointments = await RowsAsync<Appointment>(a => a.CustomerId == customer.Id);
        // Renders an appointment as TYPE/STATUS codes, using the lookups read before the import.
        string Codes(Appointment a) => types.Single(t => t.Id == a.AppointmentTypeId).TypeCode + "/" + statuses.Single(s => s.Id == a.AppointmentStatusId).StatusCode;
        // The default type is the first active type in Id order, because RowsAsync sorts by Id.
        Assert.Equal(["PICK_UP/CONFIRMED", "DROP_OFF/SCHEDULED", types.First(t => t.IsActive).TypeCode + "/SCHEDULED"], appointments.Select(Codes));
        Assert.All(appointments, a => Assert.Matches($@"^APT-{DateTime.UtcNow:yyMM}-\d{{4}}$", a.AppointmentNumber));
        // Each of the three saved appointments gets its own number.
        Assert.Equal(3, appointments.Select(a => a.AppointmentNumber).Distinct().Count());

        var second = await ImportAsync($"""
            AppointmentNumber,CustomerEmail,AppointmentType,ScheduledStart,ScheduledEnd,Title
            {appointments[0].AppointmentNumber},ap@appt.example,JOB_WORK,2026-03-10T09:00,2026-03-10T10:00,Moved
            """, (s, f, c) => s.ImportAppointmentsAsync(f, c));
        Assert.Equal((1, 1), (second.SuccessCount, second.WarningCount));
        var updated = (await RowsAsync<Appointment>(a => a.Id == appointments[0].Id)).Single();
        Assert.Equal(("JOB_WORK/SCHEDULED", "Moved", new DateTime(2026, 3, 10, 9, 0, 0)), (Codes(updated), updated.Title, updated.ScheduledStartTime));
    }

    [Fact]
    public async Task Equipment_InsertWithStatus_RowChecks_ThenUpdateByName()
    {
        // "Needs Maintenance", with a space, must parse. An unrecognized status only warns and
        // falls back to Operational. A missing name or type fails the row.
        var first = await ImportAsync("""
            EquipmentName,EquipmentType,Status,EquipmentNumber
            Oven Eq1,Oven,Needs Maintenance,EQ-1
            Booth Eq2,Booth,Broken,
            ,Oven,,
            Blaster Eq3,,,
            """, (s, f, c) => s.ImportEquipmentAsync(f, c));
        Assert.Equal((4, 2), (first.TotalRows, first.SuccessCount));
        Assert.Equal(["Row 3: EquipmentName is required.", "Row 4: EquipmentType is required."], first.Errors);
        Assert.Equal(["Row 2: Equipment status 'Broken' not recognized. Using 'Operational' as default."], first.Warnings);

        // The lower-case name matches "Oven Eq1". "out of service" must parse to OutOfService
        // despite the spaces and case.
        var second = await ImportAsync("""
            EquipmentName,EquipmentType,Status
            oven eq1,Convection Oven,out of service
            """, (s, f, c) => s.ImportEquipmentAsync(f, c));
        Assert.Equal((1, 1), (second.SuccessCount, second.WarningCount));
        var equipment = await RowsAsync<Equipment>(e => e.EquipmentName.EndsWith(" Eq1") || e.EquipmentName.EndsWith(" Eq2"));
        // EquipmentNumber EQ-1 survives the update because its column is absent. The name keeps
        // its original casing, which the EndsWith filter relies on.
        Assert.Equal([("Convection Oven", EquipmentStatus.OutOfService, "EQ-1"), ("Booth", EquipmentStatus.Operational, null)],
            equipment.Select(e => (e.EquipmentType, e.Status, e.EquipmentNumber)));
    }

    [Fact]
    public async Task Maintenance_InsertsForKnownEquipment_DefaultsAndTotals_RowChecks()
    {
        var oven = await AddAsync(new Equipment { EquipmentName = "Maint Oven", EquipmentType = "Oven" });
        // Row 1: a blank TotalCost is computed as LaborCost plus PartsCost, 100 + 25 = 125. Row 2:
        // a given TotalCost of 99 is stored as is, even though 10 + 5 = 15. The equipment lookup
        // ignores case.
        var result = await ImportAsync("""
            EquipmentName,MaintenanceType,Description,ScheduledDate,Status,Priority,LaborCost,PartsCost,TotalCost
            maint oven,Preventive,Check seals,2026-04-01,In Progress,critical,100,25,
            Maint Oven,Repair,Fix door,2026-04-02,Later,Whenever,10,5,99
            Ghost Oven,Repair,Nothing,2026-04-03,,,,,
            ,Repair,x,2026-04-03,,,,,
            Maint Oven,,x,2026-04-03,,,,,
            Maint Oven,Repair,,2026-04-03,,,,,
            """, (s, f, c) => s.ImportMaintenanceAsync(f, c));
        Assert.Equal((6, 2, 4), (result.TotalRows, result.SuccessCount, result.ErrorCount));
        // Unknown equipment, and a missing equipment name, maintenance type or description, each
        // fail the row.
        Assert.Equal(["Row 3: Equipment with name 'Ghost Oven' not found.", "Row 4: EquipmentName is required.",
            "Row 5: MaintenanceType is required.", "Row 6: Description is required."], result.Errors);
        // Unknown status and priority only warn and fall back to Scheduled and Normal.
        Assert.Equal(["Row 2: Maintenance status 'Later' not recognized. Using 'Scheduled' as default.",
            "Row 2: Maintenance priority 'Whenever' not recognized. Using 'Normal' as default."], result.Warnings);
        var records = await RowsAsync<MaintenanceRecord>(m => m.EquipmentId == oven.Id);
        Assert.Equal([(MaintenanceStatus.InProgress, MaintenancePriority.Critical, 125m), (MaintenanceStatus.Scheduled, MaintenancePriority.Normal, 99m)],
            records.Select(m => (m.Status, m.Priority, m.TotalCost)));
    }

    [Fact]
    public async Task Vendors_InsertStrippingQuotes_NameRequired_RepeatedNameUpdatesTheNewVendor_ThenUpdateByName()
    {
        var first = await ImportAsync(""""
            CompanyName,ContactName,Email,CreditLimit
            """Vend A""",'Pat',a@vend.example,500
            Vend B,Sam,,
            ,Nobody,x@vend.example,
            Vend B,Sam Again,,
            """", (s, f, c) => s.ImportVendorsAsync(f, c));
        // Row 4 repeats "Vend B" from row 2. It updates the vendor inserted in this same import
        // and counts as a success, so three of four rows succeed.
        Assert.Equal((4, 3, 1), (first.TotalRows, first.SuccessCount, first.ErrorCount));
        Assert.Equal(["Row 3: CompanyName is required."], first.Errors);
        Assert.Equal(["Row 4: Updated existing vendor 'Vend B'."], first.Warnings);

        // The vendor is matched by a lower-case name. Only Email and IsPreferred change.
        var second = await ImportAsync("""
            CompanyName,Email,IsPreferred
            vend a,new@vend.example,true
            """, (s, f, c) => s.ImportVendorsAsync(f, c));
        Assert.Equal(1, second.SuccessCount);
        Assert.Equal(["Row 1: Updated existing vendor 'vend a'."], second.Warnings);
        var vendors = await RowsAsync<Vendor>(v => v.CompanyName.StartsWith("Vend "));
        // Vend A keeps its contact name and credit limit from the first import and takes the new
        // email. Vend B has the later contact name, and its blank credit limit is null.
        Assert.Equal([("Vend A", "Pat", "new@vend.example", (decimal?)500m, true), ("Vend B", "Sam Again", null, null, false)],
            vendors.Select(v => (v.CompanyName, v.ContactName, v.Email, v.CreditLimit, v.IsPreferred)));
    }

    [Fact]
    public async Task ShopWorkers_InsertWithRoles_UnknownRoleWarns_NameRequired_ThenUpdateByName()
    {
        var first = await ImportAsync("""
            Name,Role,Phone
            Wes Worker,Oven Operator,555-1
            Quinn Worker,Painter,
            ,Coater,
            """, (s, f, c) => s.ImportShopWorkersAsync(f, c));
        Assert.Equal((3, 2, 1), (first.TotalRows, first.SuccessCount, first.ErrorCount));
        Assert.Equal(["Row 3: Name is required."], first.Errors);
        Assert.Contains(first.Warnings, w => w.StartsWith("Row 2: Role 'Painter' not recognized."));
        Assert.Equal([ShopWorkerRole.OvenOperator, ShopWorkerRole.GeneralLabor],
            (await RowsAsync<ShopWorker>(w => w.Name.EndsWith(" Worker"))).Select(w => w.Role));

        var second = await ImportAsync("""
            Name,Role,Phone
            wes worker,coater,555-2
            """, (s, f, c) => s.ImportShopWorkersAsync(f, c));
        Assert.Equal(["Row 1: Updated existing shop worker 'wes worker'."], second.Warnings);
        var wes = (await RowsAsync<ShopWorker>(w => w.Name == "Wes Worker")).Single();
        Assert.Equal((ShopWorkerRole.Coater, "555-2"), (wes.Role, wes.Phone));
    }

    [Fact]
    public async Task PrepServices_InsertNameRequired_ThenUpdateByNameKeepsOmittedValues()
    {
        // A row without a ServiceName fails; its other cells do not matter.
        var first = await ImportAsync("""
            ServiceName,Description,DisplayOrder
            Powder Bake Prep,Bake out oils,5
            ,Nothing,1
            """, (s, f, c) => s.ImportPrepServicesAsync(f, c));
        Assert.Equal((2, 1, 1), (first.TotalRows, first.SuccessCount, first.ErrorCount));
        Assert.Equal(["Row 2: ServiceName is required."], first.Errors);

        var second = await ImportAsync("""
            ServiceName,DisplayOrder
            powder bake prep,9
            """, (s, f, c) => s.ImportPrepServicesAsync(f, c));
        Assert.Equal(["Row 1: Updated existing prep service 'powder bake prep'."], second.Warnings);
        var service = (await RowsAsync<PrepService>(p => p.ServiceName == "Powder Bake Prep")).Single();
        Assert.Equal(("Bake out oils", 9, true), (service.Description, service.DisplayOrder, service.IsActive));
    }

    [Fact]
    public async Task Expenses_InsertWithGeneratedNumbers_AccountChecks_SoftReferences_DuplicateNumbersSkipped()
    {
        var vendor = await AddAsync(new Vendor { CompanyName = "Exp Vendor" });
        var accounts = await RowsAsync<Account>();
        // Generated expense numbers take the year and month from each row's Date, not from today:
        // March 2025 gives EXP-2503-NNNN. Row 3 keeps its supplied number. "exp-t-1" in row 4
        // duplicates it without regard to case and is skipped. A missing expense account or an
        // unknown payment account fails the row. An unknown vendor, job or payment method only
        // warns, and the row is saved.
        var first = await ImportAsync("""
            ExpenseNumber,Date,VendorName,ExpenseAccountNumber,PaymentAccountNumber,JobNumber,PaymentMethod,Amount
            ,2025-03-10,exp vendor,6100,1000,,check,10
            ,2025-03-11,,6100,1000,,Cash,20
            EXP-T-1,2025-03-12,,6100,1000,,Cash,30
            exp-t-1,2025-03-13,,6100,1000,,Cash,40
            ,2025-03-14,,,1000,,Cash,50
            ,2025-03-15,,6100,9999,,Cash,60
            ,2025-03-16,Nobody,6100,1000,JOB-NONE,Barter,70
            """, (s, f, c) => s.ImportExpensesAsync(f, c));
        // Success stays true even though two rows failed. Rows 1, 2, 3 and 7 succeed.
        Assert.Equal((true, 7, 4, 2, 1), (first.Success, first.TotalRows, first.SuccessCount, first.ErrorCount, first.SkippedCount));
        Assert.Equal(["Row 5: ExpenseAccountNumber is required.", "Row 6: Payment account number '9999' not found in Chart of Accounts."], first.Errors);
        Assert.Equal(["Row 4: Expense number 'exp-t-1' already exists. Skipping.", "Row 7: Vendor 'Nobody' not found — expense will be saved without a vendor link.",
            "Row 7: Job 'JOB-NONE' not found — expense will be saved without a job link.", "Row 7: Unknown PaymentMethod 'Barter'. Defaulting to Cash."], first.Warnings);

        // Row 1 names an existing number and is skipped. Row 2 gets 0004, the next after the
        // highest number already used, 0003.
        var second = await ImportAsync("""
            ExpenseNumber,Date,ExpenseAccountNumber,PaymentAccountNumber,PaymentMethod,Amount
            EXP-2503-0002,2025-03-20,6100,1000,Cash,5
            ,2025-03-21,6100,1000,Cash,6
            """, (s, f, c) => s.ImportExpensesAsync(f, c));
        Assert.Equal((1, 1), (second.SuccessCount, second.SkippedCount));
        var expenses = await RowsAsync<Expense>(e => e.Date < new DateTime(2025, 4, 1) && e.Date >= new DateTime(2025, 3, 1));
        // Row 7 took 0003 in the first import, because the failing rows 5 and 6 used no number.
        Assert.Equal([("EXP-2503-0001", (int?)vendor.Id, PaymentMethod.Check, 10m), ("EXP-2503-0002", null, PaymentMethod.Cash, 20m),
            ("EXP-T-1", null, PaymentMethod.Cash, 30m), ("EXP-2503-0003", null, PaymentMethod.Cash, 70m), ("EXP-2503-0004", null, PaymentMethod.Cash, 6m)],
            expenses.Select(e => (e.ExpenseNumber, e.VendorId, e.PaymentMethod, e.Amount)));
        // Every saved expense points at the seeded 6100 expense account and the 1000 payment
        // account.
        Assert.All(expenses, e => Assert.Equal(("6100", "1000"),
            (accounts.Single(a => a.Id == e.ExpenseAccountId).AccountNumber, accounts.Single(a => a.Id == e.PaymentAccountId).AccountNumber)));
    }

    [Fact]
    public async Task ChartOfAccounts_InsertAndUpdateByNumber_SystemAccountsSkipped_TypeChecks_RowsNumberedFromTwo()
    {
        // Here row numbers start at 2, counting the header as row 1, unlike the other imports.
        // Account type and subtype are parsed without regard to case. The system account 1100 is
        // skipped with a warning rather than updated.
        var first = await ImportAsync("""
            AccountNumber,Name,AccountType,AccountSubType,Description,OpeningBalance,IsActive
            7100,Fuel,Expense,Travel,Truck fuel,12.5,true
            7200,Tolls,expense,travel,,,
            1100,Receivables,Asset,AccountsReceivable,,,
            ,No Number,Expense,Other,,,
            7300,,Expense,Other,,,
            7400,Bad,Spending,Other,,,
            7500,Bad Sub,Expense,Nonsense,,,
            """, (s, f, c) => s.ImportChartOfAccountsAsync(f, c));
        Assert.Equal((7, 2, 1, 4), (first.TotalRows, first.SuccessCount, first.SkippedCount, first.ErrorCount));
        Assert.Equal(["Row 4: Account '1100' is a system account and cannot be modified. Skipping."], first.Warnings);
        // Each error is cut at ". Valid values", because the messages go on to list the accepted
        // values.
        Assert.Equal("Row 5: AccountNumber is required.|Row 6: Name is required.|Row 7: Unknown AccountType 'Spending'|Row 8: Unknown AccountSubType 'Nonsense'",
            string.Join("|", first.Errors.Select(e => e.Split(". Valid values")[0])));

        // 7100, from the first import, is updated by its number. Both rows succeed with no errors.
        var second = await ImportAsync("""
            AccountNumber,Name,AccountType,AccountSubType
            7100,Diesel,Expense,Travel
            6400,Legal Fees,Expense,ProfessionalFees
            """, (s, f, c) => s.ImportChartOfAccountsAsync(f, c));
        Assert.Equal((true, 2, 0), (second.Success, second.SuccessCount, second.ErrorCount));
        var accounts = await RowsAsync<Account>(a => a.AccountNumber == "7100" || a.AccountNumber == "7200" || a.AccountNumber == "1100" || a.AccountNumber == "6400");
        // Account 1100 keeps its system name and IsSystem flag, despite the "Receivables" row in
        // the first import.
        Assert.Equal([("1100", "Accounts Receivable", true), ("6400", "Legal Fees", false), ("7100", "Diesel", false), ("7200", "Tolls", false)],
            accounts.OrderBy(a => a.AccountNumber).Select(a => (a.AccountNumber, a.Name, a.IsSystem)));
        var diesel = accounts.Single(a => a.AccountNumber == "7100");
        // The update cleared the Description it omitted but kept the OpeningBalance of 12.5 from
        // the insert.
        Assert.Equal((AccountType.Expense, AccountSubType.Travel, 12.5m, null), (diesel.AccountType, diesel.AccountSubType, diesel.OpeningBalance, diesel.Description));
    }

    private Task<(Company Company, string Email)> ShopAsync()
    {
        // A lock cannot span an await, so only the task is stored under the lock. The first caller
        // starts CreateShopAsync, and every caller awaits that same task.
        lock (ShopLock)
            return _shop ??= CreateShopAsync();
    }

    private async Task<(Company, string)> CreateShopAsync()
    {
        // Creates the company, then a user for it. The user's email identifies each later request
        // scope.
        var company = await TestData.AddCompanyAsync(app, "CSV");
        var email = await TestData.AddUserAsync(app, company);
        await using var scope = app.RequestScope(email);
        // Seeds statuses, priorities, types, categories, prep services and the chart of accounts
        // as that user. Tests read these lookups back as their expected values.
        var seeded = await scope.ServiceProvider.GetRequiredService<ISeedDataService>().SeedCompanyLookupsAsync(company.Id);
        Assert.True(seeded.Success, seeded.Message);
        return (company, email);
    }

    /// <summary>Runs one import as a request of the company's user.</summary>
    private async Task<CsvImportResultDto> ImportAsync(string csv, Import import)
    {
        // Each import gets a new request scope, so no scoped service state carries over from one
        // import, or one pass, to the next.
        var (company, email) = await ShopAsync();
        await using var scope = app.RequestScope(email);
        var service = scope.ServiceProvider.GetRequiredService<ICsvImportService>();
        // The CSV goes in as UTF-8 bytes. Encoding.GetBytes writes no byte-order mark.
        return await import(service, new MemoryStream(Encoding.UTF8.GetBytes(csv)), company.Id);
    }

    private async Task<T> AddAsync<T>(T entity) where T : BaseEntity
    {
        // Sets the shop's company id before saving, so rows added here belong to the same company
        // the imports use.
        entity.CompanyId = (await ShopAsync()).Company.Id;
        await using var db = app.RawContext();
        db.Add(entity);
        // SaveChangesAsync fills in the generated Id, which tests use for expected foreign keys.
        await db.SaveChangesAsync();
        return entity;
    }

    /// <summary>The company's rows (soft-deleted too), in insert order.</summary>
    private async Task<List<T>> RowsAsync<T>(Expression<Func<T, bool>>? where = null) where T : BaseEntity
    {
        var companyId = (await ShopAsync()).Company.Id;
        await using var db = app.RawContext();
        // IgnoreQueryFilters also returns soft-deleted rows, and the explicit CompanyId condition
        // keeps the results to this shop.
        var rows = db.Set<T>().IgnoreQueryFilters().Where(e => e.CompanyId == companyId);
        // The caller's filter is applied after the company filter. Sorting by Id gives insert
        // order, which the tests' ordered expectations depend on.
        return await (where == null ? rows : rows.Where(where)).OrderBy(e => e.Id).ToListAsync();
    }
}
