using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Interfaces;

/// <summary>
/// Plan-limit checks per company; a max of -1 means unlimited, as the plan config defines.
/// </summary>
public interface ISubscriptionService
{
    /// <summary>
    /// The CanAdd checks answer whether one more item would stay within the plan's limit.
    /// </summary>
    Task<bool> CanAddUserAsync(int companyId);
    Task<bool> CanAddJobAsync(int companyId);
    Task<bool> CanAddCustomerAsync(int companyId);
    Task<bool> CanAddQuoteAsync(int companyId);
    Task<bool> CanAddCatalogItemAsync(int companyId);
    /// <summary>
    /// Photo limits are per job or per quote, not per company total.
    /// </summary>
    Task<bool> CanAddJobPhotoAsync(int companyId, int jobId);
    Task<bool> CanAddQuotePhotoAsync(int companyId, int quoteId);

    /// <summary>
    /// Returns the current count beside the plan's max, where a max of -1 means unlimited.
    /// </summary>
    Task<(int current, int max)> GetUserCountAsync(int companyId);
    Task<(int current, int max)> GetJobCountAsync(int companyId);
    Task<(int current, int max)> GetCustomerCountAsync(int companyId);
    Task<(int current, int max)> GetQuoteCountAsync(int companyId);
    Task<(int current, int max)> GetCatalogItemCountAsync(int companyId);
    Task<(int current, int max)> GetJobPhotoCountAsync(int companyId, int jobId);
    Task<(int current, int max)> GetQuotePhotoCountAsync(int companyId, int quoteId);

    Task<SubscriptionStatus> GetStatusAsync(int companyId);

    // AI feature gating — both check the plan flag AND the per-company opt-in toggle.
    Task<bool> IsAiInventoryAssistEnabledAsync(int companyId);
    Task<bool> CanUseAiPhotoQuoteAsync(int companyId);
    /// <summary>
    /// The usage count runs against MaxAiPhotoQuotesPerMonth.
    /// </summary>
    Task<(int current, int max)> GetAiPhotoQuoteUsageAsync(int companyId);

    // Days remaining until Company.SubscriptionEndDate, or null if no end date.
    // Negative numbers mean the subscription is already past its end date.
    int? DaysUntilExpiry(Company company);
}
