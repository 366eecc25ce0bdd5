/*
 * Seeds default per-company data: a chart of accounts, and lookup tables of appointment statuses
 * and appointment types. Each method first counts the company's non-deleted rows with global query
 * filters bypassed. It then builds a fixed list stamped with the company's Id and a UTC creation
 * time, adds the list, saves at once and returns how many rows it inserted. The accounts method is
 * all-or-nothing: any live account makes it return 0. The two lookup methods skip only when the
 * live count reaches their list's size; below that they fetch the existing codes and insert just
 * the standard ones that are absent.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services
{
    public partial class SeedDataService : ISeedDataService
    {
        /// <summary>
        /// Shared by all three seed methods. Each method's SaveChangesAsync commits everything
        /// pending on this context, not only the rows that method added.
        /// </summary>
        private readonly ApplicationDbContext _context;
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly RoleManager<IdentityRole> _roleManager;

        /// <summary>
        /// Returns 35 when it seeds a company with no live accounts, and 0 otherwise. It never
        /// fills gaps, so a company holding even one live account gets none of the defaults. Only
        /// company.Id is read, and company must not be null.
        /// </summary>
        private async Task<int> SeedDefaultChartOfAccountsAsync(Company company)
        {
            // IgnoreQueryFilters drops any global filters registered for Account, so the company
            // and soft-delete conditions are spelled out here instead. Soft-deleted rows are not
            // counted, so a company whose accounts are all deleted is seeded again in full.
            var existingCount = await _context.Set<Account>().IgnoreQueryFilters()
                .CountAsync(a => a.CompanyId == company.Id && !a.IsDeleted);
            // This check is all-or-nothing, unlike the lookup methods. For example, a company
            // whose only live account is one it created itself, numbered 1000, still returns 0
            // here. None of the other 34 defaults are added.
            if (existingCount > 0)
                return 0;

            // Captured once, so every seeded account carries the same CreatedAt. The lookup
            // methods call DateTime.UtcNow for each item instead.
            var now = DateTime.UtcNow;

            // Account numbers are grouped by leading digit per type: 1 for Asset, 2 for Liability,
            // 3 for Equity, 4 for Revenue, 5 for CostOfGoods and 6 for Expense. Four accounts are
            // flagged IsSystem: 1000, 1100, 2000 and 4000. Every account starts active.
            var accounts = new List<Account>
            {
                // ─── ASSETS (1000-1999) ─────────────────────────
                new Account { AccountNumber = "1000", Name = "Checking Account", AccountType = AccountType.Asset, AccountSubType = AccountSubType.Checking, IsSystem = true, IsActive = true, Description = "Primary business checking account", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "1010", Name = "Savings Account", AccountType = AccountType.Asset, AccountSubType = AccountSubType.Savings, IsSystem = false, IsActive = true, Description = "Business savings account", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "1100", Name = "Accounts Receivable", AccountType = AccountType.Asset, AccountSubType = AccountSubType.AccountsReceivable, IsSystem = true, IsActive = true, Description = "Amounts owed by customers for services", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "1200", Name = "Inventory - Powder", AccountType = AccountType.Asset, AccountSubType = AccountSubType.Inventory, IsSystem = false, IsActive = true, Description = "Powder coating materials in stock", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "1210", Name = "Inventory - Consumables", AccountType = AccountType.Asset, AccountSubType = AccountSubType.Inventory, IsSystem = false, IsActive = true, Description = "Masking, tape, and other consumables", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "1300", Name = "Equipment", AccountType = AccountType.Asset, AccountSubType = AccountSubType.FixedAsset, IsSystem = false, IsActive = true, Description = "Ovens, booths, sandblasters, and equipment", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "1310", Name = "Accumulated Depreciation", AccountType = AccountType.Asset, AccountSubType = AccountSubType.FixedAsset, IsSystem = false, IsActive = true, Description = "Accumulated depreciation on equipment", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "1400", Name = "Prepaid Expenses", AccountType = AccountType.Asset, AccountSubType = AccountSubType.OtherCurrentAsset, IsSystem = false, IsActive = true, Description = "Prepaid insurance, rent, and other items", CompanyId = company.Id, CreatedAt = now },

                // ─── LIABILITIES (2000-2999) ─────────────────────
                new Account { AccountNumber = "2000", Name = "Accounts Payable", AccountType = AccountType.Liability, AccountSubType = AccountSubType.AccountsPayable, IsSystem = true, IsActive = true, Description = "Amounts owed to suppliers and vendors", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "2100", Name = "Credit Card Payable", AccountType = AccountType.Liability, AccountSubType = AccountSubType.CreditCard, IsSystem = false, IsActive = true, Description = "Business credit card balance", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "2200", Name = "Sales Tax Payable", AccountType = AccountType.Liability, AccountSubType = AccountSubType.OtherCurrentLiability, IsSystem = false, IsActive = true, Description = "Sales tax collected and owed to government", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "2300", Name = "Payroll Liabilities", AccountType = AccountType.Liability, AccountSubType = AccountSubType.OtherCurrentLiability, IsSystem = false, IsActive = true, Description = "Payroll taxes and withholdings owed", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "2900", Name = "Business Loan", AccountType = AccountType.Liability, AccountSubType = AccountSubType.LongTermLiability, IsSystem = false, IsActive = true, Description = "Long-term equipment or business loan", CompanyId = company.Id, CreatedAt = now },

                // ─── EQUITY (3000-3999) ──────────────────────────
                new Account { AccountNumber = "3000", Name = "Owner's Equity", AccountType = AccountType.Equity, AccountSubType = AccountSubType.OwnersEquity, IsSystem = false, IsActive = true, Description = "Owner's invested capital", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "3100", Name = "Retained Earnings", AccountType = AccountType.Equity, AccountSubType = AccountSubType.RetainedEarnings, IsSystem = false, IsActive = true, Description = "Cumulative net income retained in business", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "3200", Name = "Owner's Draw", AccountType = AccountType.Equity, AccountSubType = AccountSubType.OwnersEquity, IsSystem = false, IsActive = true, Description = "Withdrawals by owner", CompanyId = company.Id, CreatedAt = now },

                // ─── REVENUE (4000-4999) ─────────────────────────
                new Account { AccountNumber = "4000", Name = "Powder Coating Revenue", AccountType = AccountType.Revenue, AccountSubType = AccountSubType.Sales, IsSystem = true, IsActive = true, Description = "Revenue from powder coating services", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "4100", Name = "Sandblasting Revenue", AccountType = AccountType.Revenue, AccountSubType = AccountSubType.ServiceRevenue, IsSystem = false, IsActive = true, Description = "Revenue from sandblasting services", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "4200", Name = "Other Service Revenue", AccountType = AccountType.Revenue, AccountSubType = AccountSubType.ServiceRevenue, IsSystem = false, IsActive = true, Description = "Revenue from other shop services", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "4900", Name = "Other Income", AccountType = AccountType.Revenue, AccountSubType = AccountSubType.OtherIncome, IsSystem = false, IsActive = true, Description = "Miscellaneous income", CompanyId = company.Id, CreatedAt = now },

                // ─── COST OF GOODS SOLD (5000-5999) ──────────────
                new Account { AccountNumber = "5000", Name = "Cost of Goods Sold", AccountType = AccountType.CostOfGoods, AccountSubType = AccountSubType.CostOfGoodsSold, IsSystem = false, IsActive = true, Description = "Direct cost of services delivered", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "5100", Name = "Powder & Materials", AccountType = AccountType.CostOfGoods, AccountSubType = AccountSubType.CostOfGoodsSold, IsSystem = false, IsActive = true, Description = "Powder coatings and direct materials used", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "5200", Name = "Consumables & Shop Supplies", AccountType = AccountType.CostOfGoods, AccountSubType = AccountSubType.CostOfGoodsSold, IsSystem = false, IsActive = true, Description = "Masking, tape, and other job supplies", CompanyId = company.Id, CreatedAt = now },

                // ─── OPERATING EXPENSES (6000-6999) ──────────────
                new Account { AccountNumber = "6000", Name = "Advertising & Marketing", AccountType = AccountType.Expense, AccountSubType = AccountSubType.Advertising, IsSystem = false, IsActive = true, Description = "Advertising, marketing, and promotions", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6100", Name = "Equipment & Repairs", AccountType = AccountType.Expense, AccountSubType = AccountSubType.Equipment, IsSystem = false, IsActive = true, Description = "Equipment maintenance and repair costs", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6200", Name = "Insurance", AccountType = AccountType.Expense, AccountSubType = AccountSubType.Insurance, IsSystem = false, IsActive = true, Description = "Business, liability, and equipment insurance", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6300", Name = "Payroll & Labor", AccountType = AccountType.Expense, AccountSubType = AccountSubType.Payroll, IsSystem = false, IsActive = true, Description = "Wages, salaries, and payroll taxes", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6400", Name = "Professional Fees", AccountType = AccountType.Expense, AccountSubType = AccountSubType.ProfessionalFees, IsSystem = false, IsActive = true, Description = "Accounting, legal, and consulting fees", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6500", Name = "Rent & Facilities", AccountType = AccountType.Expense, AccountSubType = AccountSubType.Rent, IsSystem = false, IsActive = true, Description = "Shop rent and facility costs", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6600", Name = "Utilities", AccountType = AccountType.Expense, AccountSubType = AccountSubType.Utilities, IsSystem = false, IsActive = true, Description = "Electric, gas, water, and internet", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6700", Name = "Vehicle & Transportation", AccountType = AccountType.Expense, AccountSubType = AccountSubType.Travel, IsSystem = false, IsActive = true, Description = "Fuel, vehicle maintenance, and transport", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6800", Name = "Office Supplies", AccountType = AccountType.Expense, AccountSubType = AccountSubType.OfficeSupplies, IsSystem = false, IsActive = true, Description = "General office and administrative supplies", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6900", Name = "Bank Charges & Fees", AccountType = AccountType.Expense, AccountSubType = AccountSubType.BankCharges, IsSystem = false, IsActive = true, Description = "Bank fees, merchant processing, and wire fees", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6950", Name = "Depreciation Expense", AccountType = AccountType.Expense, AccountSubType = AccountSubType.Depreciation, IsSystem = false, IsActive = true, Description = "Depreciation on fixed assets", CompanyId = company.Id, CreatedAt = now },
                new Account { AccountNumber = "6990", Name = "Other Expenses", AccountType = AccountType.Expense, AccountSubType = AccountSubType.Other, IsSystem = false, IsActive = true, Description = "Miscellaneous business expenses", CompanyId = company.Id, CreatedAt = now },
            };

            // Nothing reaches the database until the save below. Until then the new accounts are
            // only tracked by the context.
            await _context.Set<Account>().AddRangeAsync(accounts);
            // Saving here, rather than leaving it to the caller, lets a repeat call see these
            // rows. The count above reads the database, not the change tracker, so a second call
            // then returns 0 instead of adding the accounts twice.
            await _context.SaveChangesAsync();

            // The list is never filtered, so this is always the full list size, 35.
            return accounts.Count;
        }

        /// <summary>
        /// Adds the seven standard appointment statuses for the company and returns how many were
        /// added, or 0 when seeding was skipped. Only the codes the company has no live row for are
        /// added.
        /// </summary>
        private async Task<int> SeedAppointmentStatusLookupsAsync(Company company)
        {
            // This counts live rows, not distinct standard codes. A company with seven live
            // statuses of its own custom codes is skipped, even though none of the standard codes
            // exist for it.
            var existingCount = await _context.Set<AppointmentStatusLookup>().IgnoreQueryFilters()
                .CountAsync(s => s.CompanyId == company.Id && !s.IsDeleted);

            // If we already have 7+ status lookups, skip seeding
            if (existingCount >= 7)
                return 0;

            // The threshold of 7 above matches the size of this list. With 1 to 6 live statuses,
            // only the missing codes are added.
            // Only COMPLETED, CANCELLED and NO_SHOW are terminal. SCHEDULED, COMPLETED and
            // CANCELLED are system-defined. DisplayOrder runs 1 to 7 in list order.
            var statuses = new List<AppointmentStatusLookup>
            {
                new AppointmentStatusLookup { StatusCode = "SCHEDULED", DisplayName = "Scheduled", DisplayOrder = 1, ColorClass = "primary", IconClass = "bi-calendar-check", IsActive = true, IsSystemDefined = true, IsTerminalStatus = false, Description = "Appointment has been scheduled", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
                new AppointmentStatusLookup { StatusCode = "CONFIRMED", DisplayName = "Confirmed", DisplayOrder = 2, ColorClass = "success", IconClass = "bi-check-circle", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, Description = "Customer has confirmed the appointment", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
                new AppointmentStatusLookup { StatusCode = "IN_PROGRESS", DisplayName = "In Progress", DisplayOrder = 3, ColorClass = "warning", IconClass = "bi-hourglass-split", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, Description = "Appointment is currently in progress", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
                new AppointmentStatusLookup { StatusCode = "COMPLETED", DisplayName = "Completed", DisplayOrder = 4, ColorClass = "success", IconClass = "bi-check2-all", IsActive = true, IsSystemDefined = true, IsTerminalStatus = true, Description = "Appointment was completed successfully", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
                new AppointmentStatusLookup { StatusCode = "CANCELLED", DisplayName = "Cancelled", DisplayOrder = 5, ColorClass = "danger", IconClass = "bi-x-circle", IsActive = true, IsSystemDefined = true, IsTerminalStatus = true, Description = "Appointment was cancelled", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
                new AppointmentStatusLookup { StatusCode = "NO_SHOW", DisplayName = "No Show", DisplayOrder = 6, ColorClass = "secondary", IconClass = "bi-person-x", IsActive = true, IsSystemDefined = false, IsTerminalStatus = true, Description = "Customer did not show up for appointment", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
                new AppointmentStatusLookup { StatusCode = "RESCHEDULED", DisplayName = "Rescheduled", DisplayOrder = 7, ColorClass = "info", IconClass = "bi-arrow-repeat", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, Description = "Appointment has been rescheduled to a different time", CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
            };

            // Runs the same company and soft-delete filter as the count, so both queries see the
            // same set of rows. Only the codes are loaded, into memory, for the comparison below.
            var existingCodes = await _context.Set<AppointmentStatusLookup>().IgnoreQueryFilters()
                .Where(s => s.CompanyId == company.Id && !s.IsDeleted).Select(s => s.StatusCode).ToListAsync();
            // The match is List.Contains on strings, which is exact and case-sensitive. For
            // example, live codes SCHEDULED, CONFIRMED and a custom PENDING give a count of 3,
            // which is below 7. The first two are removed here, leaving 5 to add. Added rows keep
            // their fixed DisplayOrder values, so a lone NO_SHOW is inserted with order 6,
            // whatever orders the existing rows use.
            statuses.RemoveAll(s => existingCodes.Contains(s.StatusCode));

            // The statuses are written in one save, and a failure throws before the count is
            // returned.
            await _context.Set<AppointmentStatusLookup>().AddRangeAsync(statuses);
            // As with the accounts, saving immediately makes a later call's count and code queries
            // see these rows, so they are not inserted twice.
            await _context.SaveChangesAsync();

            // This is 7 when the company had no live status.
            return statuses.Count;
        }

        /// <summary>
        /// Mirrors the status method with four types. It returns 0 when the company already has
        /// four or more live types; otherwise it returns the number of standard type codes it
        /// inserted.
        /// </summary>
        private async Task<int> SeedAppointmentTypeLookupsAsync(Company company)
        {
            // Bypasses global query filters, just as the other counts do. Soft-deleted types
            // therefore neither count toward the threshold nor block their codes from being
            // re-added.
            var existingCount = await _context.Set<AppointmentTypeLookup>().IgnoreQueryFilters()
                .CountAsync(t => t.CompanyId == company.Id && !t.IsDeleted);

            // The 4 here equals the number of types below. A company with 1 to 3 live types gets
            // only the missing codes.
            if (existingCount >= 4)
                return 0;

            // All four types are system-defined and active. JOB_WORK is the only one with
            // RequiresJobLink set. DisplayOrder runs 1 to 4 in list order and is kept as-is when
            // only some types are added.
            var types = new List<AppointmentTypeLookup>
            {
                new AppointmentTypeLookup { TypeCode = "DROP_OFF", DisplayName = "Customer Drop-Off", DisplayOrder = 1, ColorClass = "purple", IconClass = "bi-box-arrow-in-down", RequiresJobLink = false, IsActive = true, IsSystemDefined = true, Description = "Customer dropping off items for coating", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
                new AppointmentTypeLookup { TypeCode = "PICK_UP", DisplayName = "Customer Pick-Up", DisplayOrder = 2, ColorClass = "green", IconClass = "bi-box-arrow-up", RequiresJobLink = false, IsActive = true, IsSystemDefined = true, Description = "Customer picking up completed items", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
                new AppointmentTypeLookup { TypeCode = "CONSULTATION", DisplayName = "Consultation/Quote", DisplayOrder = 3, ColorClass = "blue", IconClass = "bi-chat-dots", RequiresJobLink = false, IsActive = true, IsSystemDefined = true, Description = "Consultation meeting or quote discussion", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
                new AppointmentTypeLookup { TypeCode = "JOB_WORK", DisplayName = "Scheduled Job Work", DisplayOrder = 4, ColorClass = "orange", IconClass = "bi-tools", RequiresJobLink = true, IsActive = true, IsSystemDefined = true, Description = "Scheduled work time for a specific job", CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
            };

            // Loads the company's live type codes into memory for the exact, case-sensitive match
            // below.
            var existingCodes = await _context.Set<AppointmentTypeLookup>().IgnoreQueryFilters()
                .Where(t => t.CompanyId == company.Id && !t.IsDeleted).Select(t => t.TypeCode).ToListAsync();
            // For example, a company with only PICK_UP live has a count of 1. The other three
            // types are kept and inserted, with their fixed orders 1, 3 and 4.
            types.RemoveAll(t => existingCodes.Contains(t.TypeCode));

            // The types are written in one save, and a failure throws before the count is
            // returned.
            await _context.Set<AppointmentTypeLookup>().AddRangeAsync(types);
            // Committing here means a repeat call reads these rows back from the database, so the
            // four types are not seeded twice.
            await _context.SaveChangesAsync();

            // This is 4 when the company had no live type.
            return types.Count;
        }
    }
}
