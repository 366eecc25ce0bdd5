/*
 * Seeds a multi-company shop database with platform-wide data, per-company lookup tables and full
 * demo data, and reports progress through a SeedDataResult. SeedSystemDataAsync ensures the DEMO
 * company, the six Identity roles and the SuperAdmin account, then patterns and release notes, in
 * that order, because the account needs both the company and the role. SeedCompanyLookupsAsync and
 * SeedCompanyDataAsync each work on one existing, non-deleted company. The first stops at its
 * first failure, while the second wraps each step so a failure is logged and the later steps still
 * run. All steps share one EF Core context, so a failed step clears its change tracker before the
 * next step saves.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Application.Interfaces;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

public partial class SeedDataService : ISeedDataService
{
    /// <summary>
    /// Receives the EF Core context and the Identity managers that every seeding step shares.
    /// Because one context instance tracks all steps' changes, a failed step has to clear its
    /// change tracker.
    /// </summary>
    public SeedDataService(
        ApplicationDbContext context,
        UserManager<ApplicationUser> userManager,
        RoleManager<IdentityRole> roleManager)
    {
        _context = context;
        _userManager = userManager;
        _roleManager = roleManager;
    }

    /// <summary>
    /// Turns a save failure into a short message. Only a DbUpdateException wrapping a SqlException
    /// gets special handling; any other exception falls through to the generic "Error adding" text
    /// built from its own message.
    /// </summary>
    private string GetFriendlyErrorMessage(Exception ex, string entityName = "record")
    {
        if (ex is DbUpdateException dbEx)
        {
            if (dbEx.InnerException is SqlException sqlEx)
            {
                var message = sqlEx.Message;

                // Handle unique constraint violations (common errors)
                if (sqlEx.Number == 2601 || sqlEx.Number == 2627)
                {
                    // Extract the key value and table from the error message
                    var keyMatch = message.IndexOf("The duplicate key value is (");
                    // The check is > 0, so the phrase is only used when it appears after the start
                    // of the message.
                    if (keyMatch > 0)
                    {
                        // Searches for the closing ")." from the phrase onward, so a parenthesis
                        // earlier in the message is not matched.
                        var keyEnd = message.IndexOf(").", keyMatch);
                        if (keyEnd > keyMatch)
                        {
                            // Offset 28 is the length of the search phrase, so the substring
                            // starts just after its opening parenthesis. Example: for "...The
                            // duplicate key value is (ACME, 5)." keyValue is "ACME, 5".
                            var keyValue = message.Substring(keyMatch + 28, keyEnd - keyMatch - 28);

                            // Find the index name which often contains the column name
                            var indexMatch = message.IndexOf("'IX_");
                            // Only index names starting with IX_ are parsed; any other constraint
                            // name leads to the value-only message further down.
                            if (indexMatch > 0)
                            {
                                var indexEnd = message.IndexOf("'", indexMatch + 1);
                                if (indexEnd > indexMatch)
                                {
                                    // Starts one past the opening quote, and the closing quote is
                                    // searched from there, so indexName excludes both quotes.
                                    var indexName = message.Substring(indexMatch + 1, indexEnd - indexMatch - 1);
                                    // Index name format: IX_TableName_ColumnName_CompanyId
                                    var parts = indexName.Split('_');
                                    if (parts.Length >= 3)
                                    {
                                        // The third underscore-separated segment is taken as the
                                        // column. Example: IX_Customers_Email_CompanyId splits
                                        // into IX, Customers, Email and CompanyId, giving
                                        // "Duplicate Email: ACME already exists".
                                        var columnName = parts[2];
                                        return $"Duplicate {columnName}: {keyValue} already exists";
                                    }
                                }
                            }

                            // Reached when a key value was found but no usable IX_ index name was.
                            return $"Duplicate value {keyValue} already exists";
                        }
                    }

                    // Fallback for unique constraint violation
                    return $"A {entityName} with this information already exists in the database";
                }

                // Handle foreign key constraint violations
                if (sqlEx.Number == 547 && message.Contains("FOREIGN KEY"))
                {
                    // SQL Server error 547 also covers other constraint conflicts, so the text
                    // must mention FOREIGN KEY to get this wording; otherwise the generic branch
                    // below applies.
                    return $"Cannot add {entityName}: Referenced data does not exist";
                }

                // Generic database error - extract first line only
                return $"Database error: {message.Split('\n')[0]}";
            }
        }

        // Fallback for any other errors
        return $"Error adding {entityName}: {ex.Message}";
    }

    /// <summary>
    /// Bypasses global query filters so companies of every tenant are listed. Soft-deleted rows are
    /// therefore excluded by the explicit IsDeleted test, and results are sorted by name.
    /// </summary>
    public async Task<List<Company>> GetCompaniesAsync()
    {
        return await _context.Companies
            .IgnoreQueryFilters()
            .Where(c => !c.IsDeleted)
            .OrderBy(c => c.CompanyName)
            .ToListAsync();
    }

    // Seed essential data that every system needs
    public async Task<SeedDataResult> SeedSystemDataAsync()
    {
        // Success starts true and is cleared by a refused account or by the catch below.
        var result = new SeedDataResult { Success = true };
        var details = new List<string>();
        // details collects lines for steps that added data; errors collects accounts that Identity
        // refused.
        var errors = new List<string>();

        try
        {
            // Create default company if it doesn't exist
            var defaultCompany = await SeedDefaultCompanyAsync();
            // Non-null only when the DEMO company was created on this call; an existing one adds
            // nothing here.
            if (defaultCompany != null)
            {
                details.Add($"✓ Default company created/verified");
                result.ItemsSeeded++;
            }
            
            // Seed roles
            var rolesSeeded = await SeedRolesAsync();
            // Roles are created before the SuperAdmin account so that account's role assignment
            // can find the SuperAdmin role.
            if (rolesSeeded > 0)
            {
                details.Add($"✓ {rolesSeeded} role(s) created");
                result.ItemsSeeded += rolesSeeded;
            }
            
            // Seed SuperAdmin users
            var superAdminsSeeded = await SeedSuperAdminUsersAsync(defaultCompany
                ?? await _context.Companies.IgnoreQueryFilters().FirstAsync(c => c.CompanyCode == "DEMO"), errors);
            // When no company was created, the call above queries the existing DEMO company
            // instead. FirstAsync throws if there is none, and the catch below turns that into a
            // failed result.
            if (superAdminsSeeded > 0)
            {
                details.Add($"✓ {superAdminsSeeded} SuperAdmin user(s) created");
                result.ItemsSeeded += superAdminsSeeded;
            }
            
            // Seed manufacturer lookup patterns
            var patternsSeeded = await SeedManufacturerPatternsAsync();
            // The pattern and release-note steps report how many rows they add; a count of zero
            // adds no detail line.
            if (patternsSeeded > 0)
            {
                details.Add($"✓ {patternsSeeded} manufacturer lookup pattern(s) created");
                result.ItemsSeeded += patternsSeeded;
            }

            // Seed release notes
            var releaseNotesSeeded = await SeedReleaseNotesAsync();
            if (releaseNotesSeeded > 0)
            {
                details.Add($"✓ {releaseNotesSeeded} release note(s) created");
                result.ItemsSeeded += releaseNotesSeeded;
            }

            result.Details = details;
            // A refused account is reported without stopping the steps after it.
            result.Success = errors.Count == 0;
            // Refused accounts are also copied into Warnings, so callers that read only warnings
            // still see them.
            result.Warnings.AddRange(errors);
            result.Message = errors.Any()
                ? $"System data seeded with {errors.Count} error(s): {string.Join(" ", errors)}"
                : "System data seeded successfully";
        }
        catch (Exception ex)
        {
            // ItemsSeeded keeps what earlier steps added, but Details stays unset because it is
            // only assigned after the last step.
            result.Success = false;
            result.Message = $"Error seeding system data: {ex.Message}";
        }

        return result;
    }

    /// <summary>
    /// Seeds the per-company lookup tables plus prep services and the chart of accounts. All steps
    /// share one try block, so the first exception skips the rest and the result reports failure.
    /// </summary>
    public async Task<SeedDataResult> SeedCompanyLookupsAsync(int companyId)
    {
        var result = new SeedDataResult { Success = true };
        var details = new List<string>();

        try
        {
            // The company is found regardless of global query filters; a soft-deleted company
            // counts as not found.
            var company = await _context.Companies.IgnoreQueryFilters()
                .FirstOrDefaultAsync(c => c.Id == companyId && !c.IsDeleted);

            if (company == null)
            {
                result.Success = false;
                result.Message = "Company not found";
                return result;
            }

            // Steps run in a fixed order. Each returns the number of rows it added, and zero adds
            // no detail line.
            var jobStatusesSeeded = await SeedJobStatusLookupsAsync(company);
            if (jobStatusesSeeded > 0)
            {
                details.Add($"✓ {jobStatusesSeeded} job status(es) created");
                result.ItemsSeeded += jobStatusesSeeded;
            }

            var jobPrioritiesSeeded = await SeedJobPriorityLookupsAsync(company);
            if (jobPrioritiesSeeded > 0)
            {
                details.Add($"✓ {jobPrioritiesSeeded} job priority/priorities created");
                result.ItemsSeeded += jobPrioritiesSeeded;
            }

            var quoteStatusesSeeded = await SeedQuoteStatusLookupsAsync(company);
            if (quoteStatusesSeeded > 0)
            {
                details.Add($"✓ {quoteStatusesSeeded} quote status(es) created");
                result.ItemsSeeded += quoteStatusesSeeded;
            }

            var appointmentStatusesSeeded = await SeedAppointmentStatusLookupsAsync(company);
            if (appointmentStatusesSeeded > 0)
            {
                details.Add($"✓ {appointmentStatusesSeeded} appointment status(es) created");
                result.ItemsSeeded += appointmentStatusesSeeded;
            }

            var appointmentTypesSeeded = await SeedAppointmentTypeLookupsAsync(company);
            if (appointmentTypesSeeded > 0)
            {
                details.Add($"✓ {appointmentTypesSeeded} appointment type(s) created");
                result.ItemsSeeded += appointmentTypesSeeded;
            }

            var inventoryCategoriesSeeded = await SeedInventoryCategoryLookupsAsync(company);
            if (inventoryCategoriesSeeded > 0)
            {
                details.Add($"✓ {inventoryCategoriesSeeded} inventory category/categories created");
                result.ItemsSeeded += inventoryCategoriesSeeded;
            }

            var prepServicesSeeded = await SeedPrepServicesAsync(company);
            if (prepServicesSeeded > 0)
            {
                details.Add($"✓ {prepServicesSeeded} prep service(s) created");
                result.ItemsSeeded += prepServicesSeeded;
            }

            var chartOfAccountsSeeded = await SeedDefaultChartOfAccountsAsync(company);
            if (chartOfAccountsSeeded > 0)
            {
                details.Add($"✓ {chartOfAccountsSeeded} chart of account(s) created");
                result.ItemsSeeded += chartOfAccountsSeeded;
            }

            result.Message = $"Lookup tables initialized for {company.CompanyName}";
            result.Details = details;
        }
        catch (Exception ex)
        {
            // ItemsSeeded keeps the counts of steps that finished before the failure; Details and
            // the success message are left unset.
            result.Success = false;
            result.Message = $"Error seeding lookup tables: {ex.Message}";
        }

        return result;
    }

    /// <summary>
    /// Seeds a full demo data set for one company. Failures are collected while later steps still
    /// run, and Success stays true in that case; failures show up in Details, Warnings and Message.
    /// </summary>
    public async Task<SeedDataResult> SeedCompanyDataAsync(int companyId)
    {
        var result = new SeedDataResult { Success = true };
        var details = new List<string>();

        var errors = new List<string>();

        // This lookup sits outside any try block, so a database exception here reaches the caller
        // instead of becoming an error entry.
        var company = await _context.Companies.IgnoreQueryFilters()
            .FirstOrDefaultAsync(c => c.Id == companyId && !c.IsDeleted);

        if (company == null)
        {
            result.Success = false;
            result.Message = "Company not found";
            return result;
        }

        // Step order is fixed: lookups come before the items, customers, quotes, jobs and invoices
        // seeded further down.
        await RunSeeder("Job statuses", details, errors, result, () => SeedJobStatusLookupsAsync(company));
        await RunSeeder("Job priorities", details, errors, result, () => SeedJobPriorityLookupsAsync(company));
        await RunSeeder("Quote statuses", details, errors, result, () => SeedQuoteStatusLookupsAsync(company));
        await RunSeeder("Inventory categories", details, errors, result, () => SeedInventoryCategoryLookupsAsync(company));
        await RunSeeder("Appointment statuses", details, errors, result, () => SeedAppointmentStatusLookupsAsync(company));
        await RunSeeder("Appointment types", details, errors, result, () => SeedAppointmentTypeLookupsAsync(company));

        try
        {
            // Inventory items and customers return a count plus a list of skip messages, so they
            // are handled inline rather than through RunSeeder. Example: 0 created and 3 skipped
            // adds no "already exist" line, but it adds 3 warnings and raises ItemsSkipped by 3.
            var (inventoryItemsSeeded, skippedItems) = await SeedInventoryItemsAsync(company);
            if (inventoryItemsSeeded > 0)
            {
                details.Add($"✓ {inventoryItemsSeeded} inventory item(s) created");
                result.ItemsSeeded += inventoryItemsSeeded;
            }
            else if (skippedItems.Count == 0)
            {
                details.Add($"• Inventory items already exist (skipped)");
            }
            if (skippedItems.Any())
            {
                result.Warnings.AddRange(skippedItems);
                result.ItemsSkipped += skippedItems.Count;
            }
        }
        catch (Exception ex)
        {
            // Clearing the tracker drops any entities the failed step left pending, so the next
            // step's save does not try to write them again.
            errors.Add($"✗ Inventory items: {ex.Message}");
            _context.ChangeTracker.Clear();
        }

        try
        {
            // Returns a flag rather than a count; true counts as one seeded item.
            var operatingCostsSeeded = await SeedOperatingCostsAsync(company);
            details.Add(operatingCostsSeeded ? $"✓ Operating costs created" : $"• Operating costs already exist (skipped)");
            if (operatingCostsSeeded) result.ItemsSeeded++;
        }
        catch (Exception ex)
        {
            errors.Add($"✗ Operating costs: {ex.Message}");
            _context.ChangeTracker.Clear();
        }

        await RunSeeder("Pricing tiers", details, errors, result, () => SeedPricingTiersAsync(company));

        try
        {
            // Handled the same way as inventory items: skip messages become warnings and add to
            // ItemsSkipped.
            var (customersSeeded, skippedCustomers) = await SeedCustomersAsync(company);
            if (customersSeeded > 0)
            {
                details.Add($"✓ {customersSeeded} customer(s) created");
                result.ItemsSeeded += customersSeeded;
            }
            else if (skippedCustomers.Count == 0)
            {
                details.Add($"• Customers already exist (skipped)");
            }
            if (skippedCustomers.Any())
            {
                result.Warnings.AddRange(skippedCustomers);
                result.ItemsSkipped += skippedCustomers.Count;
            }
        }
        catch (Exception ex)
        {
            errors.Add($"✗ Customers: {ex.Message}");
            _context.ChangeTracker.Clear();
        }

        await RunSeeder("Equipment", details, errors, result, () => SeedEquipmentAsync(company));
        await RunSeeder("Vendors", details, errors, result, () => SeedVendorsAsync(company));
        await RunSeeder("Named ovens", details, errors, result, () => SeedOvenCostsAsync(company));
        await RunSeeder("Catalog", details, errors, result, () => SeedCatalogAsync(company));
        await RunSeeder("Quotes", details, errors, result, () => SeedQuotesAsync(company));
        await RunSeeder("Jobs", details, errors, result, () => SeedJobsAsync(company));
        await RunSeeder("Job history", details, errors, result, () => SeedJobStatusHistoryAsync(company));
        await RunSeeder("Inv. txns", details, errors, result, () => SeedInventoryTransactionsAsync(company));
        await RunSeeder("Invoices", details, errors, result, () => SeedDemoInvoicesAsync(company));
        await RunSeeder("Vendor bills", details, errors, result, () => SeedTestDataAsync(company));
        await RunSeeder("Expenses", details, errors, result, () => SeedExpenseDataAsync(company));
        await RunSeeder("Appointments", details, errors, result, () => SeedAppointmentsAsync(company));

        // Demo login accounts are added only for the company whose code is DEMO.
        if (company.CompanyCode == "DEMO")
        {
            try
            {
                // Account refusals are written straight into errors, so comparing the count before
                // and after shows whether this call refused any account.
                var errorCountBefore = errors.Count;
                var demoUsersSeeded = await SeedDemoCompanyUsersAsync(company, errors);
                // A detail line is written when something was created or nothing was refused.
                // Example: if the admin is refused and the manager already exists, 0 are created
                // and one new error appears, so only the error is reported.
                if (demoUsersSeeded > 0 || errors.Count == errorCountBefore)
                    details.Add(demoUsersSeeded > 0
                        ? $"✓ {demoUsersSeeded} demo user(s) created"
                        : $"• Demo users already exist (skipped)");
                result.ItemsSeeded += demoUsersSeeded;
            }
            catch (Exception ex)
            {
                errors.Add($"✗ Demo users: {ex.Message}");
                _context.ChangeTracker.Clear();
            }
        }

        if (errors.Any())
        {
            // Errors go after the step lines, so Details lists every step outcome first and then
            // the failures.
            details.AddRange(errors);
            result.Warnings.AddRange(errors);
            // The message suggests a re-run; steps whose data already exists report zero and are
            // marked as skipped.
            result.Message = $"Seeding completed with {errors.Count} error(s) for {company.CompanyName}. Re-run to retry failed steps.";
        }
        else
        {
            result.Message = $"Company data seeded successfully for {company.CompanyName}";
        }
        result.Details = details;

        return result;
    }

    // Each step is wrapped in its own try/catch: a single failure is recorded as an error
    // and seeding continues with the next step.
    private async Task RunSeeder(string label, List<string> details, List<string> errors, SeedDataResult result, Func<Task<int>> seeder)
    {
        // A zero count is reported as skipped. Example: label "Job statuses" with 5 gives "✓ 5 job
        // statuses created", and with 0 gives "• Job statuses already exist (skipped)". The label
        // is lowercased only in the first form.
        try
        {
            var seeded = await seeder();
            if (seeded > 0)
            {
                details.Add($"✓ {seeded} {label.ToLower()} created");
            }
            else
            {
                details.Add($"• {label} already exist (skipped)");
            }
            result.ItemsSeeded += seeded;
        }
        catch (Exception ex)
        {
            errors.Add($"✗ {label}: {ex.Message}");
            _context.ChangeTracker.Clear();
        }
    }

    // Private helper methods for each seeding operation
    private async Task<Company?> SeedDefaultCompanyAsync()
    {
        // Looks up DEMO regardless of query filters or soft deletion, so an existing DEMO row in
        // any state prevents a second one.
        var defaultCompany = await _context.Companies.IgnoreQueryFilters()
            .FirstOrDefaultAsync(c => c.CompanyCode == "DEMO");
        if (defaultCompany == null)
        {
            defaultCompany = new Company
            {
                CompanyName = "Demo Company",
                CompanyCode = "DEMO",
                PrimaryContactName = "Admin User",
                PrimaryContactEmail = "admin@demo.com",
                Phone = "(555) 123-4567",
                Address = "123 Demo Street",
                City = "Demo City",
                State = "CA",
                ZipCode = "90210",
                IsActive = true,
                SubscriptionStartDate = DateTime.UtcNow,
                SubscriptionPlan = (int)SubscriptionPlan.Pro,
                TimeZone = "America/New_York",
                CreatedAt = DateTime.UtcNow,
                CompanyId = 0
            };
            
            await _context.Companies.AddAsync(defaultCompany);
            // The first save lets the database assign Id. CompanyId is then set to that Id and
            // saved again, so the company row refers to itself.
            await _context.SaveChangesAsync();
            
            // Set CompanyId to its own ID
            defaultCompany.CompanyId = defaultCompany.Id;
            await _context.SaveChangesAsync();
            
            return defaultCompany;
        }
        // Null means DEMO already existed; the caller uses this to tell creation apart from
        // verification.
        return null;
    }

    private async Task<int> SeedRolesAsync()
    {
        // Six fixed role names. Only the missing ones are created and counted, so a repeated run
        // returns 0.
        var roles = new[] { "SuperAdmin", "Administrator", "Manager", "Employee", "ShopFloor", "ReadOnly" };
        int created = 0;
        
        foreach (var role in roles)
        {
            if (!await _roleManager.RoleExistsAsync(role))
            {
                await _roleManager.CreateAsync(new IdentityRole(role));
                created++;
            }
        }
        
        return created;
    }

    /// <summary>
    /// Creates the platform SuperAdmin account once, linked to the DEMO company. An existing
    /// account with the same email is left untouched and 0 is returned.
    /// </summary>
    private async Task<int> SeedSuperAdminUsersAsync(Company? defaultCompany, List<string> errors)
    {
        int created = 0;
        var superAdmin = await _userManager.FindByEmailAsync("superadmin@shopdemo.example");
        if (superAdmin == null)
        {
            // defaultCompany! relies on the caller always passing a company, which
            // SeedSystemDataAsync does by falling back to a query.
            superAdmin = new ApplicationUser
            {
                UserName = "superadmin@shopdemo.example",
                Email = "superadmin@shopdemo.example",
                FirstName = "System",
                LastName = "Administrator",
                EmployeeNumber = "SA-001",
                EmailConfirmed = true,
                HireDate = DateTime.UtcNow,
                IsActive = true,
                Department = "Platform",
                Position = "Super Administrator",
                CompanyId = defaultCompany!.Id,
                CompanyRole = null, // SuperAdmin doesn't need a company role
                // SuperAdmin has all permissions (though they don't need them)
                CanManageJobs = true,
                CanManageInventory = true,
                CanManageCustomers = true,
                CanCreateQuotes = true,
                CanApproveQuotes = true,
                CanManageCalendar = true,
                CanManageProducts = true,
                CanManageEquipment = true,
                CanManageVendors = true,
                CanManageMaintenance = true
            };
            // Identity validates the user name, email and password and stores only a hash of the
            // password.
            var result = await _userManager.CreateAsync(superAdmin, "<SUPERADMIN_PASSWORD>");
            // If Identity rejects the user, for example under password policy, nothing is counted,
            // no role is assigned, and the failure is reported as an error.
            if (result.Succeeded)
            {
                // The role is assigned only after the account is stored, since Identity links
                // roles to an existing user.
                await _userManager.AddToRoleAsync(superAdmin, "SuperAdmin");
                created++;
            }
            else
            {
                // All Identity error descriptions are joined into one entry so they are reported
                // together.
                errors.Add($"✗ SuperAdmin user: {string.Join(" ", result.Errors.Select(e => e.Description))}");
            }
        }
        return created;
    }

    /// <summary>
    /// Creates up to two demo login accounts for the given company, returning 0 to 2. Each is
    /// checked by email on its own, so one existing or refused account does not stop the other.
    /// </summary>
    private async Task<int> SeedDemoCompanyUsersAsync(Company company, List<string> errors)
    {
        int created = 0;

        // Create Company Administrator for Demo Company
        var companyAdmin = await _userManager.FindByEmailAsync("demo@shopdemo.example");
        if (companyAdmin == null)
        {
            // The administrator gets every permission flag and the Administrator Identity role,
            // while CompanyRole holds the company-level name CompanyAdmin.
            companyAdmin = new ApplicationUser
            {
                UserName = "demo@shopdemo.example",
                Email = "demo@shopdemo.example",
                FirstName = "Demo",
                LastName = "User",
                EmployeeNumber = "CA-001",
                EmailConfirmed = true,
                HireDate = DateTime.UtcNow,
                IsActive = true,
                Department = "Management",
                Position = "Company Administrator",
                CompanyId = company.Id,
                CompanyRole = "CompanyAdmin",
                CanManageJobs = true,
                CanManageInventory = true,
                CanManageCustomers = true,
                CanCreateQuotes = true,
                CanApproveQuotes = true,
                CanManageCalendar = true,
                CanManageProducts = true,
                CanManageEquipment = true,
                CanManageVendors = true,
                CanManageMaintenance = true
            };
            var result = await _userManager.CreateAsync(companyAdmin, "<COMPANY_ADMIN_PASSWORD>");
            if (result.Succeeded)
            {
                await _userManager.AddToRoleAsync(companyAdmin, "Administrator");
                created++;
            }
            else
            {
                errors.Add($"✗ Demo company admin: {string.Join(" ", result.Errors.Select(e => e.Description))}");
            }
        }
        
        var manager = await _userManager.FindByEmailAsync("manager@demo.com");
        if (manager == null)
        {
            // The manager gets four permissions, has quote approval off, and leaves the other
            // flags at their ApplicationUser defaults; the Identity role is Manager.
            manager = new ApplicationUser
            {
                UserName = "manager@demo.com",
                Email = "manager@demo.com",
                FirstName = "Demo",
                LastName = "Manager",
                EmployeeNumber = "MGR-001",
                EmailConfirmed = true,
                HireDate = DateTime.UtcNow,
                IsActive = true,
                Department = "Operations",
                Position = "Operations Manager",
                CompanyId = company.Id,
                CompanyRole = "Manager",
                CanManageJobs = true,
                CanManageInventory = true,
                CanManageCustomers = true,
                CanCreateQuotes = true,
                CanApproveQuotes = false
            };
            var result = await _userManager.CreateAsync(manager, "<MANAGER_PASSWORD>");
            if (result.Succeeded)
            {
                await _userManager.AddToRoleAsync(manager, "Manager");
                created++;
            }
            else
            {
                errors.Add($"✗ Demo manager: {string.Join(" ", result.Errors.Select(e => e.Description))}");
            }
        }

        // Only accounts created on this call are counted; refusals go to errors instead.
        return created;
    }
}
