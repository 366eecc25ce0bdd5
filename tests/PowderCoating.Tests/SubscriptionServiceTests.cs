/*
 * Checks the subscription service against a shared test database. Each test seeds a company and
 * its rows through a raw context, disposes it, then resolves ISubscriptionService from a fresh
 * request scope. The counts come back as (current, max) tuples. A max of -1 means unlimited, and
 * an add check passes only while current is below max. The one test that adds a plan configuration
 * gives it a random plan number and deletes it in a finally block, because the collection's
 * database is shared.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Core.Interfaces;

namespace PowderCoating.Tests;

/// <summary>Plan limits, subscription status and AI entitlement.</summary>
[Collection(AppCollection.Name)]
public class SubscriptionServiceTests(AppFixture app)
{
    /// <summary>
    /// A plan value with no configuration row, so every maximum falls back to the service defaults.
    /// The theory below pins those defaults as 3 users, 50 jobs, 100 customers and no limit on the
    /// rest.
    /// </summary>
    private const int UnconfiguredPlan = 99;
    /// <summary>
    /// The first instant of the current UTC month, fixed when the class loads. Rows dated one
    /// second earlier fall into last month and drop out of the monthly quote and AI-usage counts.
    /// </summary>
    private static readonly DateTime StartOfMonth =
        new(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Starter allows one user and one active job, so the single user and the single in-oven job
    /// each fill their limit. Customers, quotes and catalog items stay under 25, 10 and 25. Only
    /// the IN_OVEN job counts as active; the completed, delivered, cancelled and deleted jobs are
    /// left out.
    /// </summary>
    [Fact]
    public async Task PlanLimits_StarterCompany_CountsActiveRowsAgainstItsPlan()
    {
        var company = await TestData.AddCompanyAsync(app, "SUB", c => c.SubscriptionPlan = (int)SubscriptionPlan.Starter);
        await TestData.AddUserAsync(app, company);
        await using (var db = app.RawContext())
        {
            // Upper-case codes, as the status seeding writes them; the service names them in mixed case.
            var statuses = new[] { "IN_OVEN", "COMPLETED", "DELIVERED", "CANCELLED" }
                .Select(code => new JobStatusLookup { CompanyId = company.Id, StatusCode = code, DisplayName = code })
                .ToList();
            db.JobStatusLookups.AddRange(statuses);
            // Saved first so the statuses have their Ids before the jobs below point at them.
            await db.SaveChangesAsync();
            db.Jobs.AddRange(statuses.Select(s => new Job { CompanyId = company.Id, JobNumber = s.StatusCode, JobStatusId = s.Id }));
            // A deleted job in an active status, which must still not count.
            db.Jobs.Add(new Job { CompanyId = company.Id, JobNumber = "GONE", JobStatusId = statuses[0].Id, IsDeleted = true });
            db.Customers.AddRange(new Customer { CompanyId = company.Id, CompanyName = "Kept" },
                new Customer { CompanyId = company.Id, CompanyName = "Gone", IsDeleted = true });
            db.CatalogItems.AddRange(new CatalogItem { CompanyId = company.Id, Name = "Kept" },
                new CatalogItem { CompanyId = company.Id, Name = "Gone", IsDeleted = true });
            var lastMonth = new Quote { CompanyId = company.Id, QuoteNumber = "Q-OLD" };
            db.Quotes.AddRange(lastMonth, new Quote { CompanyId = company.Id, QuoteNumber = "Q-NEW" });
            await db.SaveChangesAsync();
            // CreatedAt is moved in a second save, after the row exists. Q-OLD then lands one
            // second before this month, so only Q-NEW counts, giving 1 of 10.
            lastMonth.CreatedAt = StartOfMonth.AddSeconds(-1);
            await db.SaveChangesAsync();
        }

        // The service is resolved only after the seeding context is disposed, so it reads the
        // saved rows.
        await using var scope = app.RequestScope();
        var subscriptions = scope.ServiceProvider.GetRequiredService<ISubscriptionService>();
        // The one user from AddUserAsync fills Starter's single seat, so the next check refuses
        // another.
        Assert.Equal((1, 1), await subscriptions.GetUserCountAsync(company.Id));
        Assert.False(await subscriptions.CanAddUserAsync(company.Id));
        Assert.Equal((1, 1), await subscriptions.GetJobCountAsync(company.Id));
        Assert.False(await subscriptions.CanAddJobAsync(company.Id));
        Assert.Equal((1, 25), await subscriptions.GetCustomerCountAsync(company.Id));
        Assert.True(await subscriptions.CanAddCustomerAsync(company.Id));
        Assert.Equal((1, 10), await subscriptions.GetQuoteCountAsync(company.Id));
        Assert.True(await subscriptions.CanAddQuoteAsync(company.Id));
        Assert.Equal((1, 25), await subscriptions.GetCatalogItemCountAsync(company.Id));
        Assert.True(await subscriptions.CanAddCatalogItemAsync(company.Id));
    }

    /// <summary>
    /// Maxima are read in the order users, jobs, customers, quotes, catalog items, job photos,
    /// quote photos. Starter without overrides takes its plan values, with photos unlimited. A set
    /// override always wins over the plan, including -1 for unlimited jobs and 0 for no job photos.
    /// The unconfigured plan gets the defaults.
    /// </summary>
    [Theory]
    [InlineData((int)SubscriptionPlan.Starter, false, new[] { 1, 1, 25, 10, 25, -1, -1 })]
    [InlineData((int)SubscriptionPlan.Starter, true, new[] { 4, -1, 6, 7, 8, 0, 2 })]
    [InlineData(UnconfiguredPlan, false, new[] { 3, 50, 100, -1, -1, -1, -1 })]
    public async Task PlanLimits_MaximumComesFromOverrideThenPlanThenDefault(int plan, bool overrides, int[] expected)
    {
        var company = await TestData.AddCompanyAsync(app, "LIM", c =>
        {
            c.SubscriptionPlan = plan;
            // Without overrides the fields stay unset, so the plan or the defaults decide.
            if (!overrides) return;
            (c.MaxUsersOverride, c.MaxActiveJobsOverride, c.MaxCustomersOverride, c.MaxQuotesOverride) = (4, -1, 6, 7);
            (c.MaxCatalogItemsOverride, c.MaxJobPhotosOverride, c.MaxQuotePhotosOverride) = (8, 0, 2);
        });

        await using var scope = app.RequestScope();
        var subscriptions = scope.ServiceProvider.GetRequiredService<ISubscriptionService>();
        // The photo counts use job and quote id 1, which have no photos here; only the max
        // matters.
        int[] maxima =
        [
            (await subscriptions.GetUserCountAsync(company.Id)).max,
            (await subscriptions.GetJobCountAsync(company.Id)).max,
            (await subscriptions.GetCustomerCountAsync(company.Id)).max,
            (await subscriptions.GetQuoteCountAsync(company.Id)).max,
            (await subscriptions.GetCatalogItemCountAsync(company.Id)).max,
            (await subscriptions.GetJobPhotoCountAsync(company.Id, 1)).max,
            (await subscriptions.GetQuotePhotoCountAsync(company.Id, 1)).max,
        ];
        Assert.Equal(expected, maxima);
        // No jobs exist, so 0 is below Starter's 1, and -1 is unlimited; every row therefore
        // expects true.
        Assert.True(await subscriptions.CanAddJobAsync(company.Id));
        // A job-photo maximum of 0 refuses even the first photo, while -1 allows it.
        Assert.Equal(expected[5] != 0, await subscriptions.CanAddJobPhotoAsync(company.Id, 1));
    }

    /// <summary>
    /// Photo limits apply per job or quote. For job 1 only the plain photo counts: the AI-analysis
    /// photo, the deleted one and the photo on job 2 are left out, giving 1 of 2.
    /// </summary>
    [Fact]
    public async Task PlanLimits_PhotosCountPerJobOrQuote_LeavingOutAiAnalysisAndDeletedPhotos()
    {
        const int jobId = 1, otherJobId = 2, quoteId = 1;
        var company = await TestData.AddCompanyAsync(app, "PIC", c => (c.MaxJobPhotosOverride, c.MaxQuotePhotosOverride) = (2, 1));
        await using (var db = app.RawContext())
        {
            db.JobPhotos.AddRange(
                new JobPhoto { CompanyId = company.Id, JobId = jobId },
                new JobPhoto { CompanyId = company.Id, JobId = jobId, IsAiAnalysisPhoto = true },
                new JobPhoto { CompanyId = company.Id, JobId = jobId, IsDeleted = true },
                new JobPhoto { CompanyId = company.Id, JobId = otherJobId });
            // The quote's only photo is an AI-analysis one, so its count starts at 0 of 1.
            db.QuotePhotos.Add(new QuotePhoto { CompanyId = company.Id, QuoteId = quoteId, IsAiAnalysisPhoto = true });
            await db.SaveChangesAsync();
        }

        await using var scope = app.RequestScope();
        var subscriptions = scope.ServiceProvider.GetRequiredService<ISubscriptionService>();
        Assert.Equal((1, 2), await subscriptions.GetJobPhotoCountAsync(company.Id, jobId));
        Assert.True(await subscriptions.CanAddJobPhotoAsync(company.Id, jobId));
        Assert.Equal((0, 1), await subscriptions.GetQuotePhotoCountAsync(company.Id, quoteId));

        await using (var db = app.RawContext())
        {
            // One more plain photo each brings job 1 to 2 of 2 and the quote to 1 of 1, so both
            // checks below turn false.
            db.JobPhotos.Add(new JobPhoto { CompanyId = company.Id, JobId = jobId });
            db.QuotePhotos.Add(new QuotePhoto { CompanyId = company.Id, QuoteId = quoteId });
            await db.SaveChangesAsync();
        }
        // The same scope is reused, so these results rely on the service reading the counts again
        // rather than keeping the earlier ones.
        Assert.False(await subscriptions.CanAddJobPhotoAsync(company.Id, jobId));
        Assert.False(await subscriptions.CanAddQuotePhotoAsync(company.Id, quoteId));
    }

    /// <summary>
    /// A comped company reports 0 users with no limit (-1), even though its override is 0 and
    /// Starter allows one. It also gets both AI features without opting in. An id with no company
    /// row refuses every add and every AI use, and reports Canceled.
    /// </summary>
    [Fact]
    public async Task CompedCompanyIsUnlimitedAndEntitled_UnknownCompanyMayAddNothing()
    {
        var comped = await TestData.AddCompanyAsync(app, "CMP", c =>
        {
            c.SubscriptionPlan = (int)SubscriptionPlan.Starter;
            c.IsComped = true;
            c.MaxUsersOverride = 0;
        });
        const int unknown = int.MaxValue;

        await using var scope = app.RequestScope();
        var subscriptions = scope.ServiceProvider.GetRequiredService<ISubscriptionService>();
        Assert.Equal((0, -1), await subscriptions.GetUserCountAsync(comped.Id));
        Assert.True(await subscriptions.CanAddUserAsync(comped.Id));
        Assert.True(await subscriptions.IsAiInventoryAssistEnabledAsync(comped.Id));
        Assert.True(await subscriptions.CanUseAiPhotoQuoteAsync(comped.Id));

        Assert.False(await subscriptions.CanAddUserAsync(unknown));
        Assert.False(await subscriptions.CanAddJobAsync(unknown));
        Assert.False(await subscriptions.CanAddCustomerAsync(unknown));
        Assert.False(await subscriptions.CanAddQuoteAsync(unknown));
        Assert.False(await subscriptions.IsAiInventoryAssistEnabledAsync(unknown));
        Assert.False(await subscriptions.CanUseAiPhotoQuoteAsync(unknown));
        Assert.Equal(SubscriptionStatus.Canceled, await subscriptions.GetStatusAsync(unknown));
    }

    /// <summary>
    /// Inactive beats everything, and comped stays Active even 30 days past its end date. No end
    /// date also means Active. Otherwise the whole days left decide: 1 or more is Active, 0 down to
    /// -14 is GracePeriod, and -15 or less is Expired.
    /// </summary>
    [Theory]
    [InlineData(false, false, 30, SubscriptionStatus.Canceled)]
    [InlineData(true, true, -30, SubscriptionStatus.Active)]
    [InlineData(true, false, null, SubscriptionStatus.Active)]
    [InlineData(true, false, 1, SubscriptionStatus.Active)]
    [InlineData(true, false, 0, SubscriptionStatus.GracePeriod)]
    [InlineData(true, false, -14, SubscriptionStatus.GracePeriod)]
    [InlineData(true, false, -15, SubscriptionStatus.Expired)]
    public async Task Status_FollowsActiveFlagCompedFlagAndWholeDaysToTheEndDate(
        bool isActive, bool isComped, int? endsInDays, SubscriptionStatus expected)
    {
        var company = await TestData.AddCompanyAsync(app, "STA", c =>
        {
            (c.IsActive, c.IsComped) = (isActive, isComped);
            // The end date is set at noon UTC on the target day, so the whole-day difference from
            // today equals endsInDays at any time of day. A null endsInDays leaves no end date.
            c.SubscriptionEndDate = endsInDays.HasValue ? DateTime.UtcNow.Date.AddDays(endsInDays.Value).AddHours(12) : null;
        });

        await using var scope = app.RequestScope();
        var subscriptions = scope.ServiceProvider.GetRequiredService<ISubscriptionService>();
        Assert.Equal(expected, await subscriptions.GetStatusAsync(company.Id));
        // DaysUntilExpiry takes the loaded company and returns that same day count. It gives null
        // without an end date and still -30 in the comped case.
        Assert.Equal(endsInDays, subscriptions.DaysUntilExpiry(company));
    }

    /// <summary>
    /// The AI features need both the plan's Allow flags and the company's opt-in. Photo-quote usage
    /// is the number of AiItemPrediction rows created this month. It is checked against the company
    /// override if set, otherwise against the plan's monthly cap.
    /// </summary>
    [Fact]
    public async Task AiEntitlement_NeedsPlanFlagAndOptIn_PhotoQuotesCappedMonthlyByOverrideOrPlan()
    {
        // A random plan number keeps this configuration from clashing with seeded plans or with
        // other tests sharing the database.
        var plan = Random.Shared.Next(1000, 1_000_000);
        await using (var db = app.RawContext())
        {
            db.SubscriptionPlanConfigs.Add(new SubscriptionPlanConfig
            {
                Plan = plan, DisplayName = "AI test plan", AllowAiPhotoQuotes = true, AllowAiInventoryAssist = true, MaxAiPhotoQuotesPerMonth = 2,
            });
            await db.SaveChangesAsync();
        }
        try
        {
            void OptIn(Company c) => (c.AiPhotoQuotesEnabled, c.AiInventoryAssistEnabled) = (true, true);
            // This company is opted in on the seeded Pro plan, yet the checks below expect both
            // features off, so opting in alone is not enough.
            var seededPro = await TestData.AddCompanyAsync(app, "AIP", c => { OptIn(c); c.SubscriptionPlan = (int)SubscriptionPlan.Pro; });
            var notOptedIn = await TestData.AddCompanyAsync(app, "AIN", c => c.SubscriptionPlan = plan);
            var byPlan = await TestData.AddCompanyAsync(app, "AIC", c => { OptIn(c); c.SubscriptionPlan = plan; });
            var byOverride = await TestData.AddCompanyAsync(app, "AIO", c => { OptIn(c); c.SubscriptionPlan = plan; c.MaxAiPhotoQuotesPerMonthOverride = 3; });
            await using (var db = app.RawContext())
            {
                foreach (var company in new[] { byPlan, byOverride })
                {
                    // Of the three predictions, one is backdated into last month, leaving 2 this
                    // month. That meets the plan cap of 2 but stays under the override of 3.
                    var old = new AiItemPrediction { CompanyId = company.Id };
                    db.AiItemPredictions.AddRange(old, new AiItemPrediction { CompanyId = company.Id },
                        new AiItemPrediction { CompanyId = company.Id });
                    await db.SaveChangesAsync();
                    old.CreatedAt = StartOfMonth.AddSeconds(-1);
                    await db.SaveChangesAsync();
                }
            }

            await using var scope = app.RequestScope();
            var subscriptions = scope.ServiceProvider.GetRequiredService<ISubscriptionService>();
            Assert.False(await subscriptions.IsAiInventoryAssistEnabledAsync(seededPro.Id));
            Assert.False(await subscriptions.CanUseAiPhotoQuoteAsync(seededPro.Id));
            Assert.False(await subscriptions.IsAiInventoryAssistEnabledAsync(notOptedIn.Id));
            Assert.False(await subscriptions.CanUseAiPhotoQuoteAsync(notOptedIn.Id));
            Assert.True(await subscriptions.IsAiInventoryAssistEnabledAsync(byPlan.Id));
            Assert.Equal((2, 2), await subscriptions.GetAiPhotoQuoteUsageAsync(byPlan.Id));
            Assert.False(await subscriptions.CanUseAiPhotoQuoteAsync(byPlan.Id));
            Assert.Equal((2, 3), await subscriptions.GetAiPhotoQuoteUsageAsync(byOverride.Id));
            Assert.True(await subscriptions.CanUseAiPhotoQuoteAsync(byOverride.Id));
        }
        finally
        {
            await using var db = app.RawContext();
            // IgnoreQueryFilters lets the removal find the row even where a global query filter
            // would hide it, so the random plan is removed either way.
            db.SubscriptionPlanConfigs.RemoveRange(db.SubscriptionPlanConfigs.IgnoreQueryFilters().Where(c => c.Plan == plan));
            await db.SaveChangesAsync();
        }
    }
}
