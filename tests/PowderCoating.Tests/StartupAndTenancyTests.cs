/*
 * Checks startup seeding, per-company data isolation, the audit log written on save and the claims
 * added at sign-in, all against the shared fixture database. RawContext gives a context with no
 * signed-in user, used for setup and for checks across companies through IgnoreQueryFilters.
 * RequestScope gives a context acting as a given user, so its query filters and save logic act as
 * they would in a request. Tests create their own companies and rows with unique names, so they do
 * not depend on each other's data.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Tests;

/// <summary>Startup seeding, tenant isolation, audit log and sign-in claims.</summary>
[Collection(AppCollection.Name)]
public class StartupAndTenancyTests(AppFixture app)
{
    [Fact]
    public async Task Startup_SeedsDemoCompany_AndASecondRunAddsNothing()
    {
        // A raw context, so company-scoped sets must be read with IgnoreQueryFilters to see DEMO's
        // rows.
        await using var db = app.RawContext();
        var demo = await db.Companies.IgnoreQueryFilters().SingleAsync(c => c.CompanyCode == "DEMO");
        Assert.Equal(6, await db.Roles.CountAsync());
        var emails = await db.Users.Select(u => u.Email).ToListAsync();
        Assert.Contains("demo@shop.example", emails);
        Assert.Contains("manager@demo.com", emails);
        Assert.Equal(4, await db.SubscriptionPlanConfigs.IgnoreQueryFilters().CountAsync());
        // These exact counts are kept in variables or repeated after the second seeding run, so a
        // duplicate insert would change them.
        Assert.Equal(33, await db.Accounts.IgnoreQueryFilters().CountAsync(a => a.CompanyId == demo.Id));
        Assert.Equal(10, await db.NotificationTemplates.IgnoreQueryFilters().CountAsync(t => t.CompanyId == demo.Id));
        var releaseNotes = await db.ReleaseNotes.CountAsync();
        Assert.True(releaseNotes > 0);

        await using var scope = app.Services.CreateAsyncScope();
        var userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        // The admin's password is the one the settings give, not one written in the code.
        Assert.True(await userManager.CheckPasswordAsync((await userManager.FindByEmailAsync(AppFixture.DemoUserEmail))!, "Fixture-Admin-1"));
        // Runs seeding a second time on an already-seeded database; every count below must stay
        // the same, which shows seeding adds nothing twice.
        await SeedData.InitializeAsync(scope.ServiceProvider, userManager,
            scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>());

        Assert.Equal(1, await db.Companies.IgnoreQueryFilters().CountAsync(c => c.CompanyCode == "DEMO"));
        Assert.Equal(emails.Count, await db.Users.CountAsync());
        Assert.Equal(33, await db.Accounts.IgnoreQueryFilters().CountAsync(a => a.CompanyId == demo.Id));
        Assert.Equal(releaseNotes, await db.ReleaseNotes.CountAsync());
    }

    [Fact]
    public async Task Tenancy_UserSeesOwnCompanyOnly_NewRowsAreStamped_SuperAdminImpersonates()
    {
        // Creates a second company so there are rows the demo user must not see.
        var other = await TestData.AddCompanyAsync(app, "TEN");
        await using (var db = app.RawContext())
        {
            // Written through a raw context with an explicit CompanyId, because a request-scoped
            // save would stamp the caller's company instead.
            db.Customers.Add(new Customer { CompanyId = other.Id, CompanyName = "Other Co Customer" });
            await db.SaveChangesAsync();
        }

        await using (var scope = app.RequestScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            // No CompanyId is set here; the save has to fill it in from the signed-in user.
            var added = new Customer { CompanyName = "Stamped Customer" };
            db.Customers.Add(added);
            await db.SaveChangesAsync();

            var demoId = (await db.Users.SingleAsync(u => u.Email == AppFixture.DemoUserEmail)).CompanyId;
            // The new row gets the demo user's CompanyId, read from that user's record.
            Assert.Equal(demoId, added.CompanyId);
            // The unfiltered-looking query still returns only the demo company's customers,
            // because the context's query filter applies.
            var visible = await db.Customers.ToListAsync();
            Assert.Contains(visible, c => c.CompanyName == "Stamped Customer");
            Assert.DoesNotContain(visible, c => c.CompanyName == "Other Co Customer");
        }

        // Signed in as that user and impersonating the other company, the same query must return
        // just that company's single customer.
        await using (var scope = app.RequestScope("amorgan@shop.example", impersonatingCompanyId: other.Id))
        {
            var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var names = await db.Customers.Select(c => c.CompanyName).ToListAsync();
            Assert.Equal(["Other Co Customer"], names);
        }
    }

    [Fact]
    public async Task Audit_CreateThenEdit_WritesCreatedThenUpdatedWithChangedValuesOnly_NothingForAFailedSave()
    {
        int customerId;
        await using (var scope = app.RequestScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var customer = new Customer { CompanyName = "Audited Co", City = "Springfield" };
            db.Customers.Add(customer);
            await db.SaveChangesAsync();
            customerId = customer.Id;
            // The second save changes only City, so the Updated entry should carry that field and
            // not the unchanged name.
            customer.City = "Shelbyville";
            await db.SaveChangesAsync();

            // A save refused by the unique e-mail index leaves nothing for the next save to write.
            db.Customers.AddRange(new Customer { CompanyName = "Never Saved Co", Email = "twice@audit.example" }, new Customer { CompanyName = "Never Saved Co", Email = "twice@audit.example" });
            await Assert.ThrowsAsync<DbUpdateException>(() => db.SaveChangesAsync());
            // Clearing the tracker drops the two refused entities; without this the next
            // SaveChangesAsync would try them again and throw.
            db.ChangeTracker.Clear();
            db.CatalogCategories.Add(new CatalogCategory { Name = "Not Audited" });
            // A later successful save must not write audit entries left over from the failed one.
            await db.SaveChangesAsync();
        }

        await using var check = app.RawContext();
        var logs = await check.AuditLogs
            .Where(l => l.EntityType == "Customer"
                && l.EntityId == customerId.ToString())
            .OrderBy(l => l.Id).ToListAsync();
        // Exactly two entries, in id order: one for the insert and one for the City change.
        Assert.Equal(["Created", "Updated"], logs.Select(l => l.Action));
        Assert.Equal(AppFixture.DemoUserEmail, logs[1].UserName);
        // The Updated entry holds the new City value in NewValues and the old one in OldValues.
        Assert.Contains("Shelbyville", logs[1].NewValues);
        Assert.Contains("Springfield", logs[1].OldValues);
        // The unchanged CompanyName must not show up in NewValues, so only changed properties are
        // recorded.
        Assert.DoesNotContain("Audited Co", logs[1].NewValues);
        // No audit entry anywhere mentions the refused rows.
        Assert.False(await check.AuditLogs.AnyAsync(l => l.NewValues!.Contains("Never Saved Co")));
    }

    [Fact]
    public async Task Claims_CompanyUserGetsCompanyClaims_UserWithoutCompanyGetsNone()
    {
        // No signed-in user; claims are built directly through the factory for each user.
        await using var scope = app.RequestScope(null);
        var userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        var factory = scope.ServiceProvider.GetRequiredService<IUserClaimsPrincipalFactory<ApplicationUser>>();

        var demo = await userManager.FindByEmailAsync(AppFixture.DemoUserEmail);
        var principal = await factory.CreateAsync(demo!);
        // The CompanyId claim holds the user's company id as a string.
        Assert.Equal(demo!.CompanyId.ToString(), principal.FindFirst("CompanyId")?.Value);
        // The demo user's company is expected to be on the Enterprise plan.
        Assert.Equal("Enterprise", principal.FindFirst("SubscriptionPlan")?.Value);
        Assert.Equal("CompanyAdmin", principal.FindFirst("CompanyRole")?.Value);
        Assert.True(principal.IsInRole("Administrator"));

        var manager = await userManager.FindByEmailAsync("manager@demo.com");
        var managerPrincipal = await factory.CreateAsync(manager!);
        // The manager's Permission claims must not include ApproveQuotes.
        Assert.DoesNotContain(managerPrincipal.FindAll("Permission"), c => c.Value == "ApproveQuotes");

        // A user created with no company gets neither the CompanyId claim nor the SubscriptionPlan
        // claim.
        var loner = new ApplicationUser { UserName = "loner@shop.example", Email = "loner@shop.example" };
        Assert.True((await userManager.CreateAsync(loner)).Succeeded);
        var lonerPrincipal = await factory.CreateAsync(loner);
        Assert.Null(lonerPrincipal.FindFirst("CompanyId"));
        Assert.Null(lonerPrincipal.FindFirst("SubscriptionPlan"));
    }
}
