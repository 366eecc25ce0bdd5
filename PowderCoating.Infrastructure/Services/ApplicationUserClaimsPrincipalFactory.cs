using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;
using System.Security.Claims;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Claims are built at sign-in and stored in the cookie, so changes to the user, company or plan
/// show only after the principal is rebuilt.
/// </summary>
public class ApplicationUserClaimsPrincipalFactory : UserClaimsPrincipalFactory<ApplicationUser, IdentityRole>
{
    private readonly ApplicationDbContext _context;

    public ApplicationUserClaimsPrincipalFactory(
        UserManager<ApplicationUser> userManager,
        RoleManager<IdentityRole> roleManager,
        IOptions<IdentityOptions> options,
        ApplicationDbContext context)
        : base(userManager, roleManager, options)
    {
        _context = context;
    }

    /// <summary>
    /// Both company queries skip the global query filters, so soft-delete is checked by hand in
    /// each Where clause.
    /// </summary>
    protected override async Task<ClaimsIdentity> GenerateClaimsAsync(ApplicationUser user)
    {
        // The base call supplies the standard Identity claims (user id, name, security stamp, role
        // claims), so everything below only adds to that identity.
        var identity = await base.GenerateClaimsAsync(user);

        // A CompanyId of zero or less gets no CompanyId or SubscriptionPlan claim; the remaining
        // claims are still added.
        if (user.CompanyId > 0)
        {
            // Explicitly add CompanyId claim
            identity.AddClaim(new Claim("CompanyId", user.CompanyId.ToString()));

            // Fetch subscription plan from Company table (authoritative source),
            // bypassing the global query filters
            var company = await _context.Companies
                .IgnoreQueryFilters()
                .Where(c => c.Id == user.CompanyId && !c.IsDeleted)
                .Select(c => new { c.SubscriptionPlan })
                .FirstOrDefaultAsync();

            // No SubscriptionPlan claim is added when the company row is missing or soft-deleted,
            // so readers of this claim must handle its absence.
            if (company != null)
            {
                // Resolve display name from DB so renamed plans show correctly in claims
                var planConfig = await _context.SubscriptionPlanConfigs
                    .IgnoreQueryFilters()
                    .Where(p => p.Plan == company.SubscriptionPlan && p.IsActive && !p.IsDeleted)
                    .Select(p => new { p.DisplayName })
                    .FirstOrDefaultAsync();

                // Falls back to the enum name when no active, undeleted plan config matches, so
                // the claim always has a value once the company is found.
                var subPlanDisplayName = planConfig?.DisplayName ?? company.SubscriptionPlan.ToString();
                identity.AddClaim(new Claim("SubscriptionPlan", subPlanDisplayName));
            }
        }

        // Add user's company role if available
        if (!string.IsNullOrEmpty(user.CompanyRole))
        {
            identity.AddClaim(new Claim("CompanyRole", user.CompanyRole));
        }

        // Add user's full name
        identity.AddClaim(new Claim("FullName", user.FullName));

        // Add user's theme preference (default to light if null)
        identity.AddClaim(new Claim("Theme", user.Theme ?? "light"));

        // Add user's sidebar color preference (default to ocean if null)
        identity.AddClaim(new Claim("SidebarColor", user.SidebarColor ?? "ocean"));

        // Add user's profile picture indicator (the path itself is not put in a claim)
        identity.AddClaim(new Claim("HasProfilePicture", (!string.IsNullOrEmpty(user.ProfilePictureFilePath)).ToString().ToLower()));

        // Version claim used as cache-busting token in URLs (based on the user's last update time)
        identity.AddClaim(new Claim("ProfilePictureVersion", (user.UpdatedAt ?? DateTime.UtcNow).Ticks.ToString()));

        // Add permission claims (if user has specific permission, add it to the token)
        if (user.CanManageJobs)
            identity.AddClaim(new Claim("Permission", "ManageJobs"));

        // Each flag adds its own "Permission" claim, so a user can hold many claims of that type;
        // checks should test for a specific value rather than read a single claim.
        if (user.CanManageInventory)
            identity.AddClaim(new Claim("Permission", "ManageInventory"));

        if (user.CanManageCustomers)
            identity.AddClaim(new Claim("Permission", "ManageCustomers"));

        if (user.CanCreateQuotes)
            identity.AddClaim(new Claim("Permission", "CreateQuotes"));

        if (user.CanApproveQuotes)
            identity.AddClaim(new Claim("Permission", "ApproveQuotes"));

        if (user.CanManageCalendar)
            identity.AddClaim(new Claim("Permission", "ManageCalendar"));

        if (user.CanViewCalendar)
            identity.AddClaim(new Claim("Permission", "ViewCalendar"));

        if (user.CanManageProducts)
            identity.AddClaim(new Claim("Permission", "ManageProducts"));

        if (user.CanViewProducts)
            identity.AddClaim(new Claim("Permission", "ViewProducts"));

        if (user.CanManageEquipment)
            identity.AddClaim(new Claim("Permission", "ManageEquipment"));

        if (user.CanManageVendors)
            identity.AddClaim(new Claim("Permission", "ManageVendors"));

        if (user.CanManageMaintenance)
            identity.AddClaim(new Claim("Permission", "ManageMaintenance"));

        if (user.CanManageInvoices)
            identity.AddClaim(new Claim("Permission", "ManageInvoices"));

        if (user.CanViewReports)
            identity.AddClaim(new Claim("Permission", "ViewReports"));

        return identity;
    }
}
