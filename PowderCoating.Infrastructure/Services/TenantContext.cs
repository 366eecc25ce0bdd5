using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Interfaces;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Resolves the company of the current request the same way <see cref="ApplicationDbContext"/>
/// does: for a SuperAdmin the session value ImpersonatingCompanyId first, otherwise the user's
/// CompanyId claim. No authenticated user means no company.
/// </summary>
public class TenantContext : ITenantContext
{
    /// <summary>
    /// Company settings handed to <see cref="BillService"/> by the demo seeder. BillService reads
    /// none of them, so this holds nothing.
    /// </summary>
    public static CompanyPreferences? CompanySettings => null;

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ApplicationDbContext _context;

    public TenantContext(IHttpContextAccessor httpContextAccessor, ApplicationDbContext context)
    {
        _httpContextAccessor = httpContextAccessor;
        _context = context;
    }

    public int? GetCurrentCompanyId()
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext?.User?.Identity?.IsAuthenticated != true)
            return null;

        // Only a SuperAdmin's session override is consulted, and it wins over their own claim.
        if (httpContext.User.IsInRole("SuperAdmin"))
        {
            var impersonatingCompanyId = httpContext.Session?.GetInt32("ImpersonatingCompanyId");
            if (impersonatingCompanyId.HasValue)
                return impersonatingCompanyId.Value;
        }

        // A missing or non-integer claim yields null.
        var companyIdClaim = httpContext.User.FindFirst("CompanyId")?.Value;
        return companyIdClaim != null && int.TryParse(companyIdClaim, out var companyId) ? companyId : null;
    }

    public async Task<Company?> GetCurrentCompanyAsync()
    {
        var companyId = GetCurrentCompanyId();
        if (companyId == null)
            return null;

        // Companies carry only the soft-delete filter, so a deleted company is not returned.
        return await _context.Companies.FirstOrDefaultAsync(c => c.Id == companyId.Value);
    }

    public bool IsSuperAdmin() =>
        _httpContextAccessor.HttpContext?.User?.IsInRole("SuperAdmin") ?? false;

    // A SuperAdmin viewing no company or the platform company (Id 1).
    public bool IsPlatformAdmin() =>
        IsSuperAdmin() && GetCurrentCompanyId() is null or 1;

    public async Task<bool> UseMetricSystemAsync()
    {
        var companyId = GetCurrentCompanyId();
        if (companyId == null)
            return false;

        // The company's own preference; a company without a preferences row uses imperial units.
        var preferences = await _context.Set<CompanyPreferences>()
            .FirstOrDefaultAsync(p => p.CompanyId == companyId.Value);
        return preferences?.UseMetricSystem ?? false;
    }
}
