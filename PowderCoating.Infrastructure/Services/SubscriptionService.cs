using Microsoft.EntityFrameworkCore;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Core.Interfaces;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Reads the per-tenant subscription state and exposes <c>CanAddX</c>
/// gates for entity creation. Plan-level caps are sourced from the
/// <see cref="SubscriptionPlanConfig"/> table; per-tenant overrides
/// shadow them on the company row.
///
/// Counts bypass the global query filters (<c>IgnoreQueryFilters</c>)
/// and apply the company and soft-delete conditions explicitly.
/// </summary>
public class SubscriptionService : ISubscriptionService
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ApplicationDbContext _context;

    public SubscriptionService(
        IUnitOfWork unitOfWork,
        ApplicationDbContext context)
    {
        _unitOfWork = unitOfWork;
        _context = context;
    }

    public async Task<bool> CanAddUserAsync(int companyId)
    {
        var (current, max) = await GetUserCountAsync(companyId);
        // -1 means unlimited. Otherwise the check is strict: with max 3 and 3 active users, the
        // gate returns false.
        return max == -1 || current < max;
    }

    public async Task<bool> CanAddJobAsync(int companyId)
    {
        var (current, max) = await GetJobCountAsync(companyId);
        return max == -1 || current < max;
    }

    public async Task<bool> CanAddCustomerAsync(int companyId)
    {
        var (current, max) = await GetCustomerCountAsync(companyId);
        return max == -1 || current < max;
    }

    public async Task<bool> CanAddQuoteAsync(int companyId)
    {
        var (current, max) = await GetQuoteCountAsync(companyId);
        return max == -1 || current < max;
    }

    public async Task<bool> CanAddCatalogItemAsync(int companyId)
    {
        var (current, max) = await GetCatalogItemCountAsync(companyId);
        return max == -1 || current < max;
    }

    public async Task<(int current, int max)> GetUserCountAsync(int companyId)
    {
        var (company, config) = await GetCompanyAndConfigAsync(companyId);
        // An unknown company gets max 0, so CanAddUserAsync returns false (0 < 0 fails) rather
        // than treating it as unlimited.
        if (company == null) return (0, 0);
        // Comped companies bypass all caps. See the equivalent branch in GetStatusAsync.
        if (company.IsComped) return (0, -1);

        // Only active users count; deactivated accounts free a seat.
        var current = await _context.Users
            .IgnoreQueryFilters()
            .CountAsync(u => u.CompanyId == companyId && u.IsActive);

        // Precedence: per-tenant override, then active plan config, then a fixed default. An
        // override of -1 lifts the cap even when the plan sets one.
        var max = company.MaxUsersOverride ?? config?.MaxUsers ?? 3;
        return (current, max);
    }

    public async Task<(int current, int max)> GetJobCountAsync(int companyId)
    {
        var (company, config) = await GetCompanyAndConfigAsync(companyId);
        if (company == null) return (0, 0);
        // Comped companies bypass all caps. See the equivalent branch in GetStatusAsync.
        if (company.IsComped) return (0, -1);

        // A job counts as active only when its status row exists and its code is not one of these;
        // a job whose JobStatusId matches no lookup row is not counted.
        var terminalStatusCodes = new[] { "Completed", "Delivered", "Cancelled" };
        var current = await _context.Jobs
            .IgnoreQueryFilters()
            .Where(j => j.CompanyId == companyId
                     && !j.IsDeleted
                     && _context.JobStatusLookups
                         .IgnoreQueryFilters()
                         .Where(s => s.Id == j.JobStatusId)
                         .Select(s => s.StatusCode)
                         .Any(code => !terminalStatusCodes.Contains(code)))
            .CountAsync();

        var max = company.MaxActiveJobsOverride ?? config?.MaxActiveJobs ?? 50;
        return (current, max);
    }

    public async Task<(int current, int max)> GetCustomerCountAsync(int companyId)
    {
        var (company, config) = await GetCompanyAndConfigAsync(companyId);
        if (company == null) return (0, 0);
        // Comped companies bypass all caps. See the equivalent branch in GetStatusAsync.
        if (company.IsComped) return (0, -1);

        var current = await _context.Customers
            .IgnoreQueryFilters()
            .CountAsync(c => c.CompanyId == companyId && !c.IsDeleted);

        var max = company.MaxCustomersOverride ?? config?.MaxCustomers ?? 100;
        return (current, max);
    }

    public async Task<(int current, int max)> GetQuoteCountAsync(int companyId)
    {
        var (company, config) = await GetCompanyAndConfigAsync(companyId);
        if (company == null) return (0, 0);
        // Comped companies bypass all caps. See the equivalent branch in GetStatusAsync.
        if (company.IsComped) return (0, -1);

        // Monthly quote caps reset at midnight UTC on the first of the month, not in the tenant's
        // local time.
        var startOfMonth = new DateTime(
            DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        var current = await _context.Quotes
            .IgnoreQueryFilters()
            .CountAsync(q => q.CompanyId == companyId
                          && q.CreatedAt >= startOfMonth
                          && !q.IsDeleted);

        // With no override and no active plan row, quotes are unlimited (-1), unlike users (3),
        // active jobs (50) and customers (100).
        var max = company.MaxQuotesOverride ?? config?.MaxQuotes ?? -1;
        return (current, max);
    }

    public async Task<SubscriptionStatus> GetStatusAsync(int companyId)
    {
        var company = await _unitOfWork.Companies.GetByIdAsync(companyId);
        if (company == null) return SubscriptionStatus.Canceled;

        // Inactive companies stay Cancelled — admin disabled.
        if (!company.IsActive) return SubscriptionStatus.Canceled;

        // Comped companies are always Active, regardless of trial/grace period
        // or any subscription end date.
        if (company.IsComped) return SubscriptionStatus.Active;

        if (!company.SubscriptionEndDate.HasValue)
            return SubscriptionStatus.Active; // Legacy / never-expiring

        var daysLeft = DaysUntilExpiry(company);
        // The "is" pattern is false for null; null cannot reach here because a missing end date
        // already returned Active.
        if (daysLeft is > 0) return SubscriptionStatus.Active;
        // Grace period covers the end date itself through 14 days after it: daysLeft 0 down to
        // -14. Example: ended 10 days ago gives -10, so GracePeriod; 15 days ago gives -15, so
        // Expired.
        if (daysLeft is >= -14) return SubscriptionStatus.GracePeriod;
        return SubscriptionStatus.Expired;
    }

    public int? DaysUntilExpiry(Company company)
    {
        if (!company.SubscriptionEndDate.HasValue) return null;
        var now = DateTime.UtcNow.Date;
        // Both sides are truncated to the date, so the result is whole calendar days and ignores
        // the time of day. An end date earlier today gives 0, not a negative value.
        return (int)(company.SubscriptionEndDate.Value.Date - now).TotalDays;
    }

    public async Task<(int current, int max)> GetCatalogItemCountAsync(int companyId)
    {
        // Unlike the user, job, customer and quote counts there is no early return for a missing
        // company; the count still runs and max falls through to -1 when there is no company and
        // no config.
        var (company, config) = await GetCompanyAndConfigAsync(companyId);
        // Comped companies bypass all caps. See the equivalent branch in GetStatusAsync.
        if (company?.IsComped == true) return (0, -1);

        var current = await _context.CatalogItems
            .IgnoreQueryFilters()
            .CountAsync(c => c.CompanyId == companyId && !c.IsDeleted);

        var max = company?.MaxCatalogItemsOverride ?? config?.MaxCatalogItems ?? -1;
        return (current, max);
    }

    public async Task<bool> CanAddJobPhotoAsync(int companyId, int jobId)
    {
        var (current, max) = await GetJobPhotoCountAsync(companyId, jobId);
        return max == -1 || current < max;
    }

    public async Task<(int current, int max)> GetJobPhotoCountAsync(int companyId, int jobId)
    {
        var (company, config) = await GetCompanyAndConfigAsync(companyId);
        // Comped companies bypass all caps. See the equivalent branch in GetStatusAsync.
        if (company?.IsComped == true) return (0, -1);

        // A missing company and missing config leave max at -1, so the photo gate returns true.
        int max = company?.MaxJobPhotosOverride
               ?? config?.MaxJobPhotos
               ?? -1;

        // Exclude kiosk AI analysis photos.
        // Those rows are transient cost-tracking captures, not customer
        // job documentation, so they shouldn't count toward the tier cap.
        var current = await _context.JobPhotos
            .IgnoreQueryFilters()
            .CountAsync(p => p.JobId == jobId
                          && p.CompanyId == companyId
                          && !p.IsDeleted
                          && !p.IsAiAnalysisPhoto);

        return (current, max);
    }

    public async Task<bool> CanAddQuotePhotoAsync(int companyId, int quoteId)
    {
        var (current, max) = await GetQuotePhotoCountAsync(companyId, quoteId);
        return max == -1 || current < max;
    }

    public async Task<(int current, int max)> GetQuotePhotoCountAsync(int companyId, int quoteId)
    {
        var (company, config) = await GetCompanyAndConfigAsync(companyId);
        // Comped companies bypass all caps. See the equivalent branch in GetStatusAsync.
        if (company?.IsComped == true) return (0, -1);

        int max = company?.MaxQuotePhotosOverride
               ?? config?.MaxQuotePhotos
               ?? -1;

        // AI analysis photos are excluded here as well, matching the job photo count.
        var current = await _context.QuotePhotos
            .IgnoreQueryFilters()
            .CountAsync(p => p.QuoteId == quoteId
                          && p.CompanyId == companyId
                          && !p.IsDeleted
                          && !p.IsAiAnalysisPhoto);

        return (current, max);
    }

    public async Task<bool> IsAiInventoryAssistEnabledAsync(int companyId)
    {
        var (company, config) = await GetCompanyAndConfigAsync(companyId);
        if (company == null) return false;

        // Comped companies bypass both the plan-tier flag and the
        // per-tenant switch.
        if (company.IsComped) return true;

        // Plan-tier flag in SubscriptionPlanConfig; per-tenant flag on
        // the company.
        if (config is { AllowAiInventoryAssist: false }) return false;
        return company.AiInventoryAssistEnabled;
    }

    public async Task<bool> CanUseAiPhotoQuoteAsync(int companyId)
    {
        var (company, config) = await GetCompanyAndConfigAsync(companyId);
        if (company == null) return false;

        // Comped companies bypass the plan-tier flag, the per-tenant opt-in
        // and the monthly cap.
        if (company.IsComped) return true;

        // Three gates:
        // 1) plan tier flag in SubscriptionPlanConfig
        // 2) per-tenant opt-in on Company
        // 3) monthly usage cap (effective max from Company override or plan)
        if (config is { AllowAiPhotoQuotes: false }) return false;
        if (!company.AiPhotoQuotesEnabled) return false;

        // This reloads the company and config already fetched above; the comped and null checks
        // inside it are already settled by this point.
        var (current, max) = await GetAiPhotoQuoteUsageAsync(companyId);
        return max == -1 || current < max;
    }

    public async Task<(int current, int max)> GetAiPhotoQuoteUsageAsync(int companyId)
    {
        var (company, config) = await GetCompanyAndConfigAsync(companyId);
        if (company == null) return (0, 0);

        // Comped companies bypass the monthly cap entirely.
        if (company.IsComped) return (0, -1);

        var startOfMonth = new DateTime(
            DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);

        // Each AiItemPredictions row created this month counts as one use, counting from the first
        // of the month in UTC.
        var current = await _context.AiItemPredictions
            .IgnoreQueryFilters()
            .Where(p => p.CompanyId == companyId
                     && p.CreatedAt >= startOfMonth
                     && !p.IsDeleted)
            .CountAsync();

        var max = company.MaxAiPhotoQuotesPerMonthOverride
               ?? config?.MaxAiPhotoQuotesPerMonth
               ?? -1;

        return (current, max);
    }

    // ─── Internal ─────────────────────────────────────────────────────

    private async Task<(Company? Company, SubscriptionPlanConfig? Config)> GetCompanyAndConfigAsync(int companyId)
    {
        // Ownership and soft-delete filtering for this lookup are left to the repository.
        var company = await _unitOfWork.Companies.GetByIdAsync(companyId);
        if (company == null) return (null, null);

        // Only an active config row for the company's plan applies; with none, callers fall back
        // to overrides and then fixed defaults. If several match, the first returned is used.
        var config = await _unitOfWork.SubscriptionPlanConfigs.FirstOrDefaultAsync(
            c => c.Plan == company.SubscriptionPlan && c.IsActive);

        return (company, config);
    }
}
