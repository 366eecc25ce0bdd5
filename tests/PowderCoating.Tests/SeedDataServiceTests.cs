/*
 * Tests the admin seeding service through a super admin's request scope. It covers system data,
 * per-company lookups, the demo shop, removal of chosen seeded groups and an unknown company id.
 * Tests make their own companies through TestData, call the seeder, and compare its reported
 * counts and messages with rows read through a raw context with query filters off. Each seeding is
 * run twice to show reruns add nothing, and removal is checked against rows added by hand. The
 * count helpers return arrays in a fixed table order, so assertions compare whole arrays.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;

namespace PowderCoating.Tests;

/// <summary>Admin seeding through ISeedDataService, as a super admin's request.</summary>
[Collection(AppCollection.Name)]
public class SeedDataServiceTests(AppFixture app)
{
    /// <summary>
    /// Every request scope in this class runs as this user.
    /// </summary>
    private const string SuperAdminEmail = "amorgan@shop.example";

    [Fact]
    public async Task SystemData_SeededTwiceOverStartup_RefusedSuperAdminIsReported_SecondRunAddsNothing()
    {
        await using var db = app.RawContext();
        await using var scope = app.RequestScope(SuperAdminEmail);
        var seeder = scope.ServiceProvider.GetRequiredService<ISeedDataService>();

        // Identity refuses the built-in super admin password: the run reports it and the later
        // steps still run.
        var first = await seeder.SeedSystemDataAsync();
        Assert.False(first.Success);
        Assert.StartsWith("✗ SuperAdmin user:", Assert.Single(first.Warnings));
        // Counts are taken after the first run, so the comparison holds however much was seeded at
        // startup. Index 3 is the manufacturer lookup patterns.
        var counts = await SystemCountsAsync(db);
        Assert.True(counts[3] > 0);
        Assert.Equal(1, await db.ReleaseNotes.CountAsync(r => r.Version == "2.1.0"));

        var second = await seeder.SeedSystemDataAsync();
        // The second run still fails on the refused super admin, yet it adds no row and reports no
        // detail.
        Assert.False(second.Success);
        Assert.Equal(0, second.ItemsSeeded);
        Assert.Empty(second.Details);
        Assert.Equal(counts, await SystemCountsAsync(db));
    }

    [Fact]
    public async Task CompanyLookups_NewCompanyGetsEveryLookup_SecondRunAddsNothing()
    {
        var company = await TestData.AddCompanyAsync(app, "LKP");
        await using var scope = app.RequestScope(SuperAdminEmail);
        var seeder = scope.ServiceProvider.GetRequiredService<ISeedDataService>();

        var result = await seeder.SeedCompanyLookupsAsync(company.Id);

        Assert.True(result.Success, result.Message);
        await using var db = app.RawContext();
        // In LookupCountsAsync order these are 16 job statuses, 5 priorities, 7 quote statuses, 7
        // appointment statuses, 4 appointment types, 9 inventory categories, 8 prep services and
        // 35 accounts, 91 in all.
        int[] expected = [16, 5, 7, 7, 4, 9, 8, 35];
        Assert.Equal(expected, await LookupCountsAsync(db, company.Id));
        Assert.Equal(expected.Sum(), result.ItemsSeeded);

        var again = await seeder.SeedCompanyLookupsAsync(company.Id);
        Assert.True(again.Success);
        Assert.Equal(0, again.ItemsSeeded);
        Assert.Equal(expected, await LookupCountsAsync(db, company.Id));

        // A partial set of job statuses gets back only the code it lacks.
        db.JobStatusLookups.Remove(await db.JobStatusLookups.IgnoreQueryFilters().SingleAsync(s => s.CompanyId == company.Id && s.StatusCode == "ON_HOLD"));
        await db.SaveChangesAsync();
        var refill = await seeder.SeedCompanyLookupsAsync(company.Id);
        Assert.True(refill.Success, refill.Message);
        // One item seeded and unchanged counts show the other job statuses were neither duplicated
        // nor replaced.
        Assert.Equal(1, refill.ItemsSeeded);
        Assert.Equal(expected, await LookupCountsAsync(db, company.Id));
    }

    [Fact]
    public async Task CompanyData_FreshCompany_SeedsWholeDemoShop_SecondRunAddsNothing()
    {
        var company = await SeededCompanyAsync("DMO");

        await using var db = app.RawContext();
        // In DemoCountsAsync order: 25 customers, 10 equipment, 50 jobs, 27 invoices, 14 bills and
        // 24 expenses.
        Assert.Equal(new[] { 25, 10, 50, 27, 14, 24 }, await DemoCountsAsync(db, company.Id));
        Assert.Equal(14, await db.Set<Bill>().IgnoreQueryFilters()
            .CountAsync(b => b.CompanyId == company.Id && b.LineItems.Any()));
        Assert.Equal(10, await db.Set<BillPayment>().IgnoreQueryFilters().CountAsync(p => p.CompanyId == company.Id));
        // Seeding the demo shop creates no users for the company.
        Assert.Equal(0, await db.Users.CountAsync(u => u.CompanyId == company.Id));
        // A tiered customer's unit prices stay undiscounted ($8.50 a sq ft plus $4.50 steps); the tier comes off the subtotal once.
        var tieredItems = await db.Quotes.IgnoreQueryFilters().Where(q => q.CompanyId == company.Id && q.DiscountPercent > 0).SelectMany(q => q.QuoteItems).ToListAsync();
        Assert.NotEmpty(tieredItems);
        // For an item of 20 sq ft over 2 pieces, 10 × 8.50 = 85, so unit prices of 85, 89.50 or 94
        // all leave a remainder of 0 by 4.50.
        Assert.All(tieredItems, i => Assert.Equal(0m, (i.UnitPrice - Math.Round(i.SurfaceAreaSqFt / i.Quantity * 8.50m, 2)) % 4.5m));

        await using var scope = app.RequestScope(SuperAdminEmail);
        var again = await scope.ServiceProvider.GetRequiredService<ISeedDataService>().SeedCompanyDataAsync(company.Id);
        Assert.True(again.Success, again.Message);
        Assert.Equal(0, again.ItemsSeeded);
        // Inventory items alone are checked one by one and report each one already there.
        Assert.Equal(10, again.ItemsSkipped);
        Assert.All(again.Warnings, w => Assert.EndsWith("Already exists", w));
        Assert.Equal(new[] { 25, 10, 50, 27, 14, 24 }, await DemoCountsAsync(db, company.Id));
    }

    [Fact]
    public async Task RemoveSeedData_RemovesOnlyTheChosenGroups_MatchedBySeededKeys()
    {
        var company = await SeededCompanyAsync("RMV");
        await using var db = app.RawContext();
        var wheels = await db.CatalogCategories.IgnoreQueryFilters()
            .SingleAsync(c => c.CompanyId == company.Id && c.Name == "Automotive Wheels");
        // These rows are added by hand. The oven and customer must survive removal, but the wheel
        // sits in a seeded category and goes with it.
        db.Equipment.Add(new Equipment { CompanyId = company.Id, EquipmentName = "Own Oven", SerialNumber = "OWN-1" });
        db.CatalogItems.Add(new CatalogItem { CompanyId = company.Id, Name = "Own Wheel", CategoryId = wheels.Id });
        db.Customers.Add(new Customer { CompanyId = company.Id, CompanyName = "Own Customer", Email = "own@customer.example" });
        await db.SaveChangesAsync();

        await using var scope = app.RequestScope(SuperAdminEmail);
        var seeder = scope.ServiceProvider.GetRequiredService<ISeedDataService>();
        var result = await seeder.RemoveSeedDataAsync(company.Id, new RemoveSeedDataOptions
        {
            Equipment = true, Catalog = true, PricingTiers = true, OperatingCosts = true,
        });

        // 10 equipment + 8 categories with their 60 items and the own wheel + 4 tiers + 1 cost row.
        Assert.True(result.Success, result.Message);
        // 10 + 8 + 60 + 1 + 4 + 1 = 84; ItemsSeeded carries the number of rows removed.
        Assert.Equal(84, result.ItemsSeeded);
        Assert.Equal(["Own Oven"], await db.Equipment.IgnoreQueryFilters()
            .Where(e => e.CompanyId == company.Id).Select(e => e.EquipmentName).ToListAsync());
        Assert.Equal(0, await db.CatalogCategories.IgnoreQueryFilters().CountAsync(c => c.CompanyId == company.Id));
        Assert.Equal(0, await db.CatalogItems.IgnoreQueryFilters().CountAsync(i => i.CompanyId == company.Id));
        Assert.Equal(0, await db.PricingTiers.IgnoreQueryFilters().CountAsync(t => t.CompanyId == company.Id));
        Assert.Equal(0, await db.CompanyOperatingCosts.IgnoreQueryFilters().CountAsync(c => c.CompanyId == company.Id));
        // Customers stay at 26, the 25 seeded plus the own one, and equipment keeps only the own
        // oven. Jobs, invoices, bills and expenses were not chosen.
        Assert.Equal(new[] { 26, 1, 50, 27, 14, 24 }, await DemoCountsAsync(db, company.Id));
        // Inventory was not chosen and keeps its 10 items.
        Assert.Equal(10, await db.InventoryItems.IgnoreQueryFilters().CountAsync(i => i.CompanyId == company.Id));

        var second = await seeder.RemoveSeedDataAsync(company.Id, new RemoveSeedDataOptions { Customers = true, InventoryItems = true });

        // 27 invoices + 50 jobs + 75 quotes + 25 customers + 10 inventory items.
        Assert.True(second.Success, second.Message);
        // 27 + 50 + 75 + 25 + 10 = 187.
        Assert.Equal(187, second.ItemsSeeded);
        Assert.Equal(["Own Customer"], await db.Customers.IgnoreQueryFilters()
            .Where(c => c.CompanyId == company.Id).Select(c => c.CompanyName).ToListAsync());
        // Removing customers also takes their jobs and invoices, while bills and expenses stay.
        Assert.Equal(new[] { 1, 1, 0, 0, 14, 24 }, await DemoCountsAsync(db, company.Id));
        Assert.Equal(0, await db.Quotes.IgnoreQueryFilters().CountAsync(q => q.CompanyId == company.Id));
        Assert.Equal(0, await db.InventoryItems.IgnoreQueryFilters().CountAsync(i => i.CompanyId == company.Id));
        // No row of the company may still point at a deleted customer, job, job item, quote,
        // inventory item or invoice.
        Assert.Empty(await DanglingReferencesAsync(db, company.Id, "Customers", "Jobs", "JobItems", "Quotes", "InventoryItems", "Invoices"));
    }

    /// <summary>
    /// All three company-level entry points must refuse an id with no company and report the same
    /// message.
    /// </summary>
    [Fact]
    public async Task UnknownCompany_LookupsDataAndRemoval_ReportCompanyNotFound()
    {
        await using var scope = app.RequestScope(SuperAdminEmail);
        var seeder = scope.ServiceProvider.GetRequiredService<ISeedDataService>();
        // int.MaxValue serves as an id that no test company has.
        SeedDataResult[] results =
        [
            await seeder.SeedCompanyLookupsAsync(int.MaxValue),
            await seeder.SeedCompanyDataAsync(int.MaxValue),
            await seeder.RemoveSeedDataAsync(int.MaxValue, new RemoveSeedDataOptions { Customers = true }),
        ];
        Assert.All(results, r => Assert.False(r.Success));
        Assert.All(results, r => Assert.Equal("Company not found", r.Message));
    }

    private async Task<Company> SeededCompanyAsync(string prefix)
    {
        // Lookups are seeded before the demo data, and a fresh company must seed with no warnings,
        // so later skips come only from a rerun.
        var company = await TestData.AddCompanyAsync(app, prefix, c => { c.City = "Dayton"; c.State = "OH"; });
        await using var scope = app.RequestScope(SuperAdminEmail);
        var seeder = scope.ServiceProvider.GetRequiredService<ISeedDataService>();
        Assert.True((await seeder.SeedCompanyLookupsAsync(company.Id)).Success);
        var result = await seeder.SeedCompanyDataAsync(company.Id);
        Assert.True(result.Success, result.Message);
        Assert.Empty(result.Warnings);
        return company;
    }

    /// <summary>
    /// The company's rows left pointing at a removed row of the given tables, which SQL Server
    /// would refuse (the stand-in does not enforce foreign keys).
    /// </summary>
    private static async Task<List<string>> DanglingReferencesAsync(Infrastructure.Data.ApplicationDbContext db, int companyId, params string[] parents)
    {
        // Uses the context's own connection, opened here, so the check reads the same database the
        // context wrote.
        var connection = db.Database.GetDbConnection();
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        // SQLite's foreign_key_check returns one row per broken reference: child table, child
        // rowid, parent table and key index. Column 2 is the parent, kept only for the given
        // tables.
        command.CommandText = "PRAGMA foreign_key_check";
        var violations = new List<(string Table, long RowId)>();
        // All violations are collected, and the reader is disposed before the per-row lookups run
        // on the same connection.
        await using (var reader = await command.ExecuteReaderAsync())
            while (await reader.ReadAsync())
                if (parents.Contains(reader.GetString(2)))
                    violations.Add((reader.GetString(0), reader.GetInt64(1)));
        var dangling = new List<string>();
        foreach (var (table, rowId) in violations)
        {
            await using var owner = connection.CreateCommand();
            owner.CommandText = $"SELECT CompanyId FROM \"{table}\" WHERE rowid = $rowId";
            owner.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter("$rowId", rowId));
            // Only this company's rows count, so rows of other tests in the same database never
            // fail this one.
            if (Convert.ToInt32(await owner.ExecuteScalarAsync()) == companyId)
                dangling.Add($"{table} row {rowId}");
        }
        return dangling;
    }

    /// <summary>
    /// Order is companies, roles, users, manufacturer lookup patterns and release notes; the system
    /// test reads index 3.
    /// </summary>
    private static async Task<int[]> SystemCountsAsync(Infrastructure.Data.ApplicationDbContext db) =>
    [
        await db.Companies.IgnoreQueryFilters().CountAsync(),
        await db.Roles.CountAsync(),
        await db.Users.CountAsync(),
        await db.ManufacturerLookupPatterns.IgnoreQueryFilters().CountAsync(),
        await db.ReleaseNotes.CountAsync(),
    ];

    /// <summary>
    /// Order matches the expected array in the lookup test.
    /// </summary>
    private static async Task<int[]> LookupCountsAsync(Infrastructure.Data.ApplicationDbContext db, int companyId) =>
    [
        await db.JobStatusLookups.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.JobPriorityLookups.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.QuoteStatusLookups.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.AppointmentStatusLookups.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.AppointmentTypeLookups.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.InventoryCategoryLookups.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.PrepServices.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.Accounts.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
    ];

    /// <summary>
    /// Order is customers, equipment, jobs, invoices, bills and expenses, which every demo and
    /// removal assertion compares against.
    /// </summary>
    private static async Task<int[]> DemoCountsAsync(Infrastructure.Data.ApplicationDbContext db, int companyId) =>
    [
        await db.Customers.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.Equipment.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.Jobs.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.Invoices.IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.Set<Bill>().IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
        await db.Set<Expense>().IgnoreQueryFilters().CountAsync(x => x.CompanyId == companyId),
    ];
}
