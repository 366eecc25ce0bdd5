using PowderCoating.Core.Entities;

namespace PowderCoating.Core.Interfaces
{
    /// <summary>
    /// Resolves which company the current request acts for.
    /// </summary>
    public interface ITenantContext
    {
        /// <summary>
        /// Null when no company applies to the request.
        /// </summary>
        int? GetCurrentCompanyId();
        Task<Company?> GetCurrentCompanyAsync();
        bool IsSuperAdmin();
        bool IsPlatformAdmin();
        Task<bool> UseMetricSystemAsync();  // Returns true if company uses metric system
    }
}
