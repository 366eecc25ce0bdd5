using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Core.Entities;

namespace PowderCoating.Tests;

/// <summary>Rows a test arranges for itself, each under a company of its own.</summary>
public static class TestData
{
    /// <summary>A new company (its CompanyId points at its own Id, as the seeded DEMO's does).</summary>
    public static async Task<Company> AddCompanyAsync(AppFixture app, string codePrefix, Action<Company>? configure = null)
    {
        await using var db = app.RawContext();
        var company = new Company
        {
            CompanyName = codePrefix + " Coating",
            CompanyCode = codePrefix + Guid.NewGuid().ToString("N")[..6],
            IsActive = true,
            SubscriptionStartDate = DateTime.UtcNow,
        };
        configure?.Invoke(company);
        db.Companies.Add(company);
        await db.SaveChangesAsync();
        company.CompanyId = company.Id;
        await db.SaveChangesAsync();
        return company;
    }

    /// <summary>A user of the company, in the given role; returns the e-mail to sign in with.</summary>
    public static async Task<string> AddUserAsync(AppFixture app, Company company, string role = "Administrator")
    {
        await using var scope = app.Services.CreateAsyncScope();
        var userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        var email = $"user-{Guid.NewGuid():N}@{company.CompanyCode.ToLowerInvariant()}.example";
        var user = new ApplicationUser { UserName = email, Email = email, CompanyId = company.Id, CompanyRole = "CompanyAdmin" };
        var created = await userManager.CreateAsync(user);
        if (!created.Succeeded) throw new InvalidOperationException(string.Join(", ", created.Errors.Select(e => e.Description)));
        await userManager.AddToRoleAsync(user, role);
        return email;
    }
}
