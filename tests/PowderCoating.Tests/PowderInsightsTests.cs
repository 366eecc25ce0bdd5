/*
 * Tests the powder insights service end to end. Each test builds its own company with a Shop
 * helper over a raw context and saves powders, jobs, coats and usage logs. It then opens a request
 * scope as that company's user and checks the dashboard, the per-job summary or the result of
 * recording an actual. ShopAsync must run first, because it saves the statuses, priority and
 * customer whose ids every job needs. Helpers only add rows to the context and SaveAsync writes
 * them, so each test saves before it calls the service.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;

namespace PowderCoating.Tests;

/// <summary>Powder insights on a company of the test's own, as that company's user.</summary>
[Collection(AppCollection.Name)]
public class PowderInsightsTests(AppFixture app)
{
    /// <summary>
    /// Demand counts only estimates on coats of active jobs with a live powder. The inactive job's
    /// 100 lbs, the deleted powder's 6 lbs, the coat with no powder and the zero and null estimates
    /// add nothing.
    /// </summary>
    [Fact]
    public async Task Dashboard_ForecastsLowStockFromOpenJobsDemandOnly()
    {
        await using var shop = await ShopAsync("PWD");
        var black = shop.Powder("Jet Black", onHand: 10, reorderPoint: 12);
        var white = shop.Powder("Signal White", onHand: 50, reorderPoint: 5);
        var retired = shop.Powder("Old Red", onHand: 0);
        // The powder is marked deleted before the save, so its coat still sits on an active job.
        // The dashboard must drop the powder but still count that job.
        retired.IsDeleted = true;
        // One active job mixes two black coats of different sequence and a white coat with an
        // actual but no usage log. It also has a coat with no powder and black coats estimated at
        // zero and null.
        shop.Job(active: true, surfaceSqFt: 30,
            Coat(black, 4), Coat(black, 8, sequence: 2), Coat(white, 3, actual: 1),
            Coat(null, 5), Coat(black, 0), Coat(black, null));
        shop.Job(active: true, surfaceSqFt: 0, Coat(black, 2));
        // Inactive means the done status from ShopAsync, so these 100 lbs of black must stay out
        // of demand.
        shop.Job(active: false, surfaceSqFt: 0, Coat(black, 100));
        shop.Job(active: true, surfaceSqFt: 0, Coat(retired, 6));
        await shop.SaveAsync();

        await using var scope = app.RequestScope(shop.UserEmail);
        var dashboard = await scope.ServiceProvider.GetRequiredService<IPowderInsightsService>()
            .GetDashboardAsync(shop.Company.Id);

        // Black: 4 + 8 + 2 = 14 lbs over two open jobs against 10 on hand; white: 3 against 50.
        Assert.Equal(["Jet Black", "Signal White"], dashboard.LowStockAlerts.Select(a => a.Name));
        var (b, w) = (dashboard.LowStockAlerts[0], dashboard.LowStockAlerts[1]);
        // Black's shortfall is demand less stock, 14 - 10 = 4. Its 10 on hand is also under its
        // reorder point of 12, and two active jobs need it.
        Assert.Equal((14m, 4m, true, true, 2), (b.ScheduledDemandLbs, b.ShortfallLbs, b.IsAtRisk, b.IsBelowReorderPoint, b.ActiveJobCount));
        // White needs 3 lbs against 50 on hand, so the shortfall is 0 rather than -47 and neither
        // flag is set.
        Assert.Equal((3m, 0m, false, false, 1), (w.ScheduledDemandLbs, w.ShortfallLbs, w.IsAtRisk, w.IsBelowReorderPoint, w.ActiveJobCount));
        // 14 + 3 = 17; the 5 lbs with no powder and the deleted powder's 6 lbs stay out.
        Assert.Equal(17m, dashboard.TotalEstimatedPowderNeededLbs);
        // All three active jobs count, including the one whose only powder is deleted; the
        // inactive job does not.
        Assert.Equal(3, dashboard.ActiveJobsNeedingPowder);
        // The white coat's 1 lb actual has no usage log behind it, and readiness still reports no
        // job with actual data, so no efficiency row is built.
        Assert.Equal(0, dashboard.Readiness.JobsWithActualData);
        Assert.False(dashboard.Readiness.IsLayer2Ready);
        Assert.Empty(dashboard.EfficiencyBySku);
    }

    /// <summary>
    /// Readiness follows the count of logged jobs. Below 10 there is no efficiency, at 10 a per-SKU
    /// efficiency appears, and reorder suggestions and waste patterns appear only at 150.
    /// </summary>
    [Fact]
    public async Task Dashboard_EfficiencyFromTenJobsWithUsage_ReorderAndWasteFrom150()
    {
        await using var shop = await ShopAsync("PWL");
        var graphite = shop.Powder("Graphite", onHand: 20, reorderQuantity: 5, coverage: 30);
        // Due in 10 days, so its 6 lbs fall inside the 30-day pipeline; the 100 lbs due in 60 days
        // fall outside it.
        shop.Job(active: true, surfaceSqFt: 0, due: DateTime.UtcNow.AddDays(10), Coat(graphite, 6));
        shop.Job(active: true, surfaceSqFt: 0, due: DateTime.UtcNow.AddDays(60), Coat(graphite, 100));
        await using var scope = app.RequestScope(shop.UserEmail);
        var insights = scope.ServiceProvider.GetRequiredService<IPowderInsightsService>();

        // Each finished job: 12 sq ft x 2 pieces coated with 1 lb, estimated 1 lb: 24 sq ft/lb.
        async Task AddFinishedJobsAsync(int count)
        {
            // Each job is saved as done with an actual and a matching log from Logged, the way
            // recording leaves it. Jobs pile up across calls because they share the shop's
            // context.
            for (var i = 0; i < count; i++)
                shop.Logged(shop.Job(active: false, surfaceSqFt: 12, quantity: 2, Coat(graphite, 1, actual: 1)));
            await shop.SaveAsync();
        }

        await AddFinishedJobsAsync(9);
        var nine = await insights.GetDashboardAsync(shop.Company.Id);
        // Layer 3 progress is the share of 150 logged jobs as a whole percent: 9 / 150 = 6.
        Assert.Equal((9, false, 6), (nine.Readiness.JobsWithActualData, nine.Readiness.IsLayer2Ready, nine.Readiness.Layer3ProgressPercent));
        Assert.Empty(nine.EfficiencyBySku);

        await AddFinishedJobsAsync(1);
        var ten = await insights.GetDashboardAsync(shop.Company.Id);
        Assert.True(ten.Readiness.IsLayer2Ready);
        // Catalog coverage is 30 and actual is 24 sq ft/lb, so (24 - 30) / 30 = -20 % and the SKU
        // is below spec. There are ten samples of 1 lb estimated and 1 lb used each.
        var efficiency = Assert.Single(ten.EfficiencyBySku);
        Assert.Equal((30m, 24m, -20.0m, 10, 10m, 10m, true, true),
            (efficiency.CatalogCoverageSqFtPerLb, efficiency.ActualAvgCoverageSqFtPerLb, efficiency.VariancePct,
             efficiency.SampleCount, efficiency.TotalEstimatedLbs, efficiency.TotalActualLbs, efficiency.IsBelowSpec, efficiency.HasEnoughData));
        // Ten jobs make Layer 2 ready, but no reorder suggestion is made before Layer 3.
        Assert.Empty(ten.ReorderSuggestions);

        await AddFinishedJobsAsync(139);
        var almost = await insights.GetDashboardAsync(shop.Company.Id);
        // 149 / 150 shows as 99, not 100, and Layer 3 stays unready until the 150th logged job.
        Assert.Equal((149, false, 99), (almost.Readiness.JobsWithActualData, almost.Readiness.IsLayer3Ready, almost.Readiness.Layer3ProgressPercent));
        Assert.Empty(almost.WastePatterns);

        // The 150th job: a free-text powder 50 % over its estimate, and one exactly 20 % over.
        var wasteJob = shop.Job(active: false, surfaceSqFt: 12, Coat(null, 2, actual: 3), Coat(null, 5, actual: 6, sequence: 2));
        shop.Logged(wasteJob);
        await shop.SaveAsync();
        var full = await insights.GetDashboardAsync(shop.Company.Id);

        Assert.Equal((150, true, 100), (full.Readiness.JobsWithActualData, full.Readiness.IsLayer3Ready, full.Readiness.Layer3ProgressPercent));
        // 149 lbs over six months = 24.83 a month; 6 lbs due within 30 days + 24.83 - 20 on hand = 10.8.
        var reorder = Assert.Single(full.ReorderSuggestions);
        // The sample count is 149 because only graphite jobs count; the 150th job's coats have no
        // powder.
        Assert.Equal((6m, 24.83m, 10.8m, 149, 1.0m),
            (reorder.PipelineDemand30DaysLbs, reorder.HistoricalAvgMonthlyUsageLbs, reorder.SuggestedOrderQtyLbs, reorder.SampleJobCount, reorder.ConfidenceScore));
        var waste = Assert.Single(full.WastePatterns);
        // The inventory name is null because the coat has no powder.
        Assert.Equal((wasteJob.JobNumber, 2m, 3m, 50.0m, (string?)null), (waste.JobNumber, waste.EstimatedLbs, waste.ActualLbs, waste.OveragePct, waste.InventoryItemName));
    }

    /// <summary>
    /// The summary lists every coat of every item with its variance. It returns null for another
    /// company's job even though that job's id exists.
    /// </summary>
    [Fact]
    public async Task JobSummary_PerCoatVarianceAndTotals_OtherCompanysJobIsNull()
    {
        await using var shop = await ShopAsync("PWS");
        var black = shop.Powder("Jet Black", onHand: 10);
        // Clear has sequence 2 and is passed first, yet the summary lists Base before it, so coats
        // come ordered by sequence within their item.
        var job = shop.Job(active: true, surfaceSqFt: 10, Coat(black, 2, name: "Clear", sequence: 2), Coat(black, 4, actual: 5));
        job.JobItems.First().Description = "Alpha rack";
        // This coat is built outside Job, so the company id that Job stamps on its coats has to be
        // set here.
        var primer = Coat(null, 0, actual: 1.5m, name: "Primer");
        primer.CompanyId = shop.Company.Id;
        job.JobItems.Add(new JobItem { CompanyId = shop.Company.Id, Description = "Beta bracket", Quantity = 1, Coats = { primer } });
        await using var other = await ShopAsync("PWO");
        var otherJob = other.Job(active: true, surfaceSqFt: 0, Coat(null, 1));
        await shop.SaveAsync();
        await other.SaveAsync();

        await using var scope = app.RequestScope(shop.UserEmail);
        var insights = scope.ServiceProvider.GetRequiredService<IPowderInsightsService>();
        var summary = await insights.GetJobPowderSummaryAsync(job.Id, shop.Company.Id);

        Assert.NotNull(summary);
        // Base varies by 5 - 4 = 1 lb, which is 1 / 4 = 25 %. Clear has no actual, so it has no
        // variance. Primer is estimated at 0, so it has a 1.5 lb variance but no percent.
        Assert.Equal(new (string, string, string?, decimal, decimal?, decimal?, decimal?)[]
            {
                ("Alpha rack", "Base", "Jet Black", 4m, 5m, 1m, 25m),
                ("Alpha rack", "Clear", "Jet Black", 2m, null, null, null),
                ("Beta bracket", "Primer", null, 0m, 1.5m, 1.5m, null),
            },
            summary.Coats.Select(c => (c.ItemDescription, c.CoatName, c.ColorName, c.EstimatedLbs!.Value, c.ActualLbs, c.VarianceLbs, c.VariancePct)));
        // Estimated is 4 + 2 + 0 = 6 and actual is 5 + 1.5 = 6.5. Total variance adds only coats
        // with an actual, 1 + 1.5 = 2.5, not 6.5 - 6. Clear's missing actual leaves HasAllActuals
        // false.
        Assert.Equal((6m, 6.5m, 2.5m, false), (summary.TotalEstimatedLbs, summary.TotalActualLbs, summary.TotalVarianceLbs, summary.HasAllActuals));
        Assert.Null(await insights.GetJobPowderSummaryAsync(otherJob.Id, shop.Company.Id));
    }

    [Fact]
    public async Task RecordActual_SetsCoatAndLogsVarianceInOneSave_MissingEstimateCountsAsZero()
    {
        await using var shop = await ShopAsync("PWR");
        var black = shop.Powder("Jet Black", onHand: 10);
        // The second coat has neither powder nor estimate, so recording on it must treat the
        // estimate as 0.
        var job = shop.Job(active: true, surfaceSqFt: 10, Coat(black, 4), Coat(null, null, name: "Top", sequence: 2));
        await shop.SaveAsync();
        var (estimated, unestimated) = (job.JobItems.First().Coats.First(), job.JobItems.First().Coats.Last());
        // The user id is read back from the database because the service takes an id, not the
        // email.
        var userId = await shop.UserIdAsync();

        await using var scope = app.RequestScope(shop.UserEmail);
        var insights = scope.ServiceProvider.GetRequiredService<IPowderInsightsService>();
        var result = await insights.RecordActualUsageAsync(estimated.Id, 5m, userId, shop.Company.Id, "gun totalizer");
        var free = await insights.RecordActualUsageAsync(unestimated.Id, 2m, userId, shop.Company.Id);

        // 5 - 4 = 1 lb over, which is 1 / 4 = 25 %.
        Assert.Equal((true, 5m, 4m, 1m, 25m), (result.Success, result.ActualLbs, result.EstimatedLbs, result.VarianceLbs, result.VariancePct));
        // A missing estimate counts as 0, so the variance is the whole 2 lbs and the percent is 0,
        // not null.
        Assert.Equal((true, 0m, 2m, 0m), (free.Success, free.EstimatedLbs, free.VarianceLbs, free.VariancePct));
        // A fresh raw context reads what was saved, not what the scope's context still tracks.
        await using var db = app.RawContext();
        var coat = await db.JobItemCoats.IgnoreQueryFilters().SingleAsync(c => c.Id == estimated.Id);
        // The context stamps UpdatedBy with the request user's name over the id the service sets.
        Assert.Equal((5m, shop.UserEmail), (coat.ActualPowderUsedLbs, coat.UpdatedBy));
        var log = await db.PowderUsageLogs.IgnoreQueryFilters().SingleAsync(l => l.JobItemCoatId == estimated.Id);
        Assert.Equal((job.Id, coat.JobItemId, black.Id, 5m, 4m, 1m, userId, "gun totalizer", shop.Company.Id),
            (log.JobId, log.JobItemId, log.InventoryItemId, log.ActualLbsUsed, log.EstimatedLbs, log.VarianceLbs, log.RecordedByUserId, log.Notes, log.CompanyId));
        // Stock stays at 10, so recording logs usage without taking it out of inventory.
        Assert.Equal(10m, (await db.InventoryItems.IgnoreQueryFilters().SingleAsync(i => i.Id == black.Id)).QuantityOnHand);
    }

    [Fact]
    public async Task RecordActual_RefusesOtherCompanysCoatAndNonPositiveLbs_WritingNothing()
    {
        await using var shop = await ShopAsync("PWC");
        var job = shop.Job(active: true, surfaceSqFt: 0, Coat(null, 3));
        await using var other = await ShopAsync("PWX");
        var otherJob = other.Job(active: true, surfaceSqFt: 0, Coat(null, 3));
        await shop.SaveAsync();
        await other.SaveAsync();
        var coatId = job.JobItems.First().Coats.First().Id;

        await using var scope = app.RequestScope(shop.UserEmail);
        var insights = scope.ServiceProvider.GetRequiredService<IPowderInsightsService>();
        // The other company's coat id is asked for under this company's id.
        var foreign = await insights.RecordActualUsageAsync(otherJob.JobItems.First().Coats.First().Id, 2m, "u", shop.Company.Id);
        var zero = await insights.RecordActualUsageAsync(coatId, 0m, "u", shop.Company.Id);
        var negative = await insights.RecordActualUsageAsync(coatId, -1m, "u", shop.Company.Id);

        Assert.Equal((false, "Coat not found."), (foreign.Success, foreign.ErrorMessage));
        Assert.All([zero, negative], r => Assert.Equal((false, "Actual lbs must be greater than zero."), (r.Success, r.ErrorMessage)));
        await using var db = app.RawContext();
        // Neither company gets a log row and no coat of either gets an actual, so every refusal
        // writes nothing.
        Assert.Equal(0, await db.PowderUsageLogs.IgnoreQueryFilters()
            .CountAsync(l => l.CompanyId == shop.Company.Id || l.CompanyId == other.Company.Id));
        Assert.Equal(0, await db.JobItemCoats.IgnoreQueryFilters().CountAsync(c => (c.CompanyId == shop.Company.Id || c.CompanyId == other.Company.Id)
            && c.ActualPowderUsedLbs != null));
    }

    /// <summary>
    /// Builds an unsaved coat where PowderToOrder is the estimate and ActualPowderUsedLbs the
    /// actual; Job sets its CompanyId.
    /// </summary>
    private static JobItemCoat Coat(InventoryItem? powder, decimal? estimate, decimal? actual = null, string name = "Base", int sequence = 1) =>
        new() { InventoryItem = powder, PowderToOrder = estimate, ActualPowderUsedLbs = actual, CoatName = name, Sequence = sequence };

    private async Task<Shop> ShopAsync(string prefix)
    {
        var company = await TestData.AddCompanyAsync(app, prefix);
        var email = await TestData.AddUserAsync(app, company);
        var shop = new Shop(app.RawContext(), company, email);
        // Index 0, IN_OVEN, is the active status and index 1, COMPLETED, the done one that Job
        // picks between.
        var statuses = new[] { "IN_OVEN", "COMPLETED" }.Select((code, i) => new JobStatusLookup
            { CompanyId = company.Id, StatusCode = code, DisplayName = code, DisplayOrder = i }).ToArray();
        var priority = new JobPriorityLookup { CompanyId = company.Id, PriorityCode = "NORMAL", DisplayName = "Normal" };
        var customer = new Customer { CompanyId = company.Id, CompanyName = prefix + " Customer" };
        shop.Db.AddRange(statuses);
        shop.Db.AddRange(priority, customer);
        // Saved before the ids are read, since the database assigns them on save and every Job
        // call needs them.
        await shop.Db.SaveChangesAsync();
        (shop.ActiveStatusId, shop.DoneStatusId, shop.PriorityId, shop.CustomerId) = (statuses[0].Id, statuses[1].Id, priority.Id, customer.Id);
        return shop;
    }

    /// <summary>Rows of one test company, added through one raw context.</summary>
    private sealed class Shop(Infrastructure.Data.ApplicationDbContext db, Company company, string userEmail) : IAsyncDisposable
    {
        public Infrastructure.Data.ApplicationDbContext Db { get; } = db;
        public Company Company { get; } = company;
        public string UserEmail { get; } = userEmail;
        /// <summary>
        /// ShopAsync fills these after its save, and Job reads them; a Shop built any other way
        /// would give jobs zero ids.
        /// </summary>
        public int ActiveStatusId, DoneStatusId, PriorityId, CustomerId;

        public InventoryItem Powder(string name, decimal onHand, decimal reorderPoint = 0, decimal reorderQuantity = 0, decimal? coverage = null)
        {
            var powder = new InventoryItem { CompanyId = Company.Id, SKU = name, Name = name, ColorName = name, QuantityOnHand = onHand,
                ReorderPoint = reorderPoint, ReorderQuantity = reorderQuantity, CoverageSqFtPerLb = coverage };
            Db.InventoryItems.Add(powder);
            return powder;
        }

        /// <summary>
        /// The public overloads default quantity to 1 and due date to none. Named arguments such as
        /// due: or quantity: pick between the DateTime and decimal overloads.
        /// </summary>
        public Job Job(bool active, decimal surfaceSqFt, params JobItemCoat[] coats) => Job(active, surfaceSqFt, 1, null, coats);

        public Job Job(bool active, decimal surfaceSqFt, DateTime due, params JobItemCoat[] coats) => Job(active, surfaceSqFt, 1, due, coats);

        public Job Job(bool active, decimal surfaceSqFt, decimal quantity, params JobItemCoat[] coats) => Job(active, surfaceSqFt, quantity, null, coats);

        /// <summary>
        /// Every job gets one item carrying all its coats plus the item's area and quantity. Its
        /// status is the active or done id from ShopAsync.
        /// </summary>
        private Job Job(bool active, decimal surfaceSqFt, decimal quantity, DateTime? due, JobItemCoat[] coats)
        {
            foreach (var coat in coats)
                coat.CompanyId = Company.Id;
            var job = new Job
            {
                CompanyId = Company.Id, JobNumber = "J-" + Guid.NewGuid().ToString("N")[..8], CustomerId = CustomerId,
                JobStatusId = active ? ActiveStatusId : DoneStatusId, JobPriorityId = PriorityId, DueDate = due,
                JobItems = { new JobItem { CompanyId = Company.Id, Description = "Part", Quantity = quantity, SurfaceAreaSqFt = surfaceSqFt, Coats = coats.ToList() } },
            };
            Db.Jobs.Add(job);
            return job;
        }

        /// <summary>A usage log for every coat of the job that has an actual, as recording writes it.</summary>
        public void Logged(Job job)
        {
            foreach (var item in job.JobItems)
                foreach (var coat in item.Coats.Where(c => c.ActualPowderUsedLbs.HasValue))
                    Db.PowderUsageLogs.Add(new PowderUsageLog
                    {
                        CompanyId = Company.Id, Job = job, JobItem = item, JobItemCoat = coat, InventoryItem = coat.InventoryItem,
                        ActualLbsUsed = coat.ActualPowderUsedLbs!.Value, EstimatedLbs = coat.PowderToOrder ?? 0,
                        VarianceLbs = coat.ActualPowderUsedLbs.Value - (coat.PowderToOrder ?? 0), RecordedByUserId = "u",
                    });
        }

        public Task SaveAsync() => Db.SaveChangesAsync();

        public ValueTask DisposeAsync() => Db.DisposeAsync();

        /// <summary>
        /// SingleAsync throws unless exactly one user has this email.
        /// </summary>
        public async Task<string> UserIdAsync() =>
            (await Db.Users.SingleAsync(u => u.Email == UserEmail)).Id;
    }
}
