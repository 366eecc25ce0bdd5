/*
 * Computes powder usage analytics for one company from EF Core queries over jobs, job item coats,
 * inventory items and usage logs. Recording an actual usage stores the pounds on the coat and
 * appends a usage log row. The number of distinct jobs in those logs decides which dashboard
 * sections are built. A low-stock forecast from estimated demand on non-terminal jobs is always
 * built, per-SKU coverage efficiency is added once the second threshold is met, and reorder
 * suggestions and waste patterns are added once the third is met. Apart from the injected context
 * and logger, no state is kept between calls.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.DTOs.Powder;
using PowderCoating.Application.Interfaces;
using PowderCoating.Infrastructure.Data;
using PowderCoating.Shared.Constants;

namespace PowderCoating.Infrastructure.Services;

public class PowderInsightsService : IPowderInsightsService
{
    private readonly ApplicationDbContext _context;
    private readonly ILogger<PowderInsightsService> _logger;

    public PowderInsightsService(ApplicationDbContext context, ILogger<PowderInsightsService> logger)
    {
        _context = context;
        _logger = logger;
    }

    // ── Data readiness ────────────────────────────────────────────────────────

    public async Task<PowderDataReadiness> GetDataReadinessAsync(int companyId)
    {
        // Counts distinct jobs rather than log rows, so a job with ten recorded coats adds one
        // toward readiness.
        var jobsWithData = await _context.PowderUsageLogs
            .Where(l => !l.IsDeleted && l.CompanyId == companyId)
            .Select(l => l.JobId)
            .Distinct()
            .CountAsync();

        // Both readiness flags and the progress bar are measured against these configured job
        // counts.
        var layer3Min = AppConstants.PowderInsights.Layer3MinJobs;
        var layer2Min = AppConstants.PowderInsights.Layer2MinJobs;

        // Progress truncates toward zero and is capped at 100. For example, 13 jobs against a
        // minimum of 40 gives 13 × 100.0 / 40 = 32.5, which is reported as 32.
        return new PowderDataReadiness
        {
            JobsWithActualData = jobsWithData,
            Layer3MinJobs = layer3Min,
            Layer2MinJobs = layer2Min,
            IsLayer2Ready = jobsWithData >= layer2Min,
            IsLayer3Ready = jobsWithData >= layer3Min,
            Layer3ProgressPercent = Math.Min(100, (int)(jobsWithData * 100.0 / layer3Min))
        };
    }

    // ── Dashboard ─────────────────────────────────────────────────────────────

    public async Task<PowderInsightsDashboardDto> GetDashboardAsync(int companyId)
    {
        // Readiness is computed first because its flags decide which of the more expensive
        // sections below are queried at all.
        var readiness = await GetDataReadinessAsync(companyId);
        var dashboard = new PowderInsightsDashboardDto { Readiness = readiness };

        dashboard.LowStockAlerts = await GetLowStockForecastAsync(companyId);

        // Both totals are sums over forecast rows, so only powders with estimated demand on active
        // jobs and a non-deleted inventory item contribute. Job counts are distinct per powder and
        // then added, so a job using two powders counts twice.
        dashboard.TotalEstimatedPowderNeededLbs = dashboard.LowStockAlerts.Sum(a => a.ScheduledDemandLbs);
        dashboard.ActiveJobsNeedingPowder = dashboard.LowStockAlerts.Sum(a => a.ActiveJobCount);

        // Sections whose layer is not ready are left at whatever the DTO initialises them to.
        if (readiness.IsLayer2Ready)
            dashboard.EfficiencyBySku = await GetEfficiencyBySkuAsync(companyId);

        if (readiness.IsLayer3Ready)
        {
            dashboard.ReorderSuggestions = await GetReorderSuggestionsAsync(companyId);
            dashboard.WastePatterns = await GetWastePatternsAsync(companyId);
        }

        return dashboard;
    }

    // ── Job summary ───────────────────────────────────────────────────────────

    public async Task<JobPowderSummaryDto?> GetJobPowderSummaryAsync(int jobId, int companyId)
    {
        // Matching on company as well as id makes another company's job id return null, just like
        // a missing one.
        var job = await _context.Jobs
            .FirstOrDefaultAsync(j => j.Id == jobId && j.CompanyId == companyId && !j.IsDeleted);

        if (job == null) return null;

        // Coats are grouped visually by ordering on item description, then by coat sequence within
        // an item.
        var coats = await _context.JobItemCoats
            .Include(c => c.JobItem)
            .Include(c => c.InventoryItem)
            .Where(c => !c.IsDeleted && c.CompanyId == companyId && c.JobItem.JobId == jobId)
            .OrderBy(c => c.JobItem.Description)
            .ThenBy(c => c.Sequence)
            .ToListAsync();

        var summaries = coats.Select(c =>
        {
            // Variance needs both an estimate and an actual, and the percentage also needs a
            // positive estimate. For example, an estimate of 2.0 lb with an actual of 2.5 lb gives
            // 0.5 lb and 25%.
            var variance = c.ActualPowderUsedLbs.HasValue && c.PowderToOrder.HasValue
                ? c.ActualPowderUsedLbs.Value - c.PowderToOrder.Value : (decimal?)null;
            var variancePct = variance.HasValue && c.PowderToOrder.HasValue && c.PowderToOrder.Value > 0
                ? variance.Value / c.PowderToOrder.Value * 100 : (decimal?)null;

            return new CoatPowderSummaryDto
            {
                JobItemCoatId = c.Id,
                JobItemId = c.JobItemId,
                ItemDescription = c.JobItem.Description,
                CoatName = c.CoatName,
                ColorName = c.ColorName ?? c.InventoryItem?.ColorName,
                InventoryItemName = c.InventoryItem?.Name,
                EstimatedLbs = c.PowderToOrder,
                ActualLbs = c.ActualPowderUsedLbs,
                VarianceLbs = variance,
                VariancePct = variancePct,
                IsRecorded = c.ActualPowderUsedLbs.HasValue
            };
        }).ToList();

        return new JobPowderSummaryDto
        {
            JobId = jobId,
            JobNumber = job.JobNumber,
            Coats = summaries,
            TotalEstimatedLbs = summaries.Sum(c => c.EstimatedLbs ?? 0),
            TotalActualLbs = summaries.Sum(c => c.ActualLbs ?? 0),
            TotalVarianceLbs = summaries.Sum(c => c.VarianceLbs ?? 0),
            HasAllActuals = summaries.Any() && summaries.All(c => c.IsRecorded),
        };
    }

    // ── Record actual ─────────────────────────────────────────────────────────

    public async Task<RecordUsageResultDto> RecordActualUsageAsync(
        int jobItemCoatId, decimal actualLbs, string userId, int companyId, string? notes = null)
    {
        // Any exception is logged with the coat id and turned into a failed result, so callers
        // never see the exception itself.
        try
        {
            var coat = await _context.JobItemCoats
                .Include(c => c.JobItem)
                .FirstOrDefaultAsync(c => c.Id == jobItemCoatId && c.CompanyId == companyId && !c.IsDeleted);

            if (coat == null)
                return new RecordUsageResultDto { Success = false, ErrorMessage = "Coat not found." };

            // Zero or negative weights are rejected before anything on the entity is modified.
            if (actualLbs <= 0)
                return new RecordUsageResultDto { Success = false, ErrorMessage = "Actual lbs must be greater than zero." };

            // A coat without an estimate is treated as estimated at 0, so its variance equals the
            // actual and its percentage is reported as 0.
            var estimated = coat.PowderToOrder ?? 0;
            var variance = actualLbs - estimated;

            // The coat keeps only the latest actual, but every call appends a new log row.
            // Recording the same coat twice therefore leaves two logs, and both count toward
            // history and waste patterns.
            coat.ActualPowderUsedLbs = actualLbs;
            coat.UpdatedAt = DateTime.UtcNow;
            coat.UpdatedBy = userId;

            var log = new PowderCoating.Core.Entities.PowderUsageLog
            {
                JobId = coat.JobItem.JobId,
                JobItemId = coat.JobItemId,
                JobItemCoatId = jobItemCoatId,
                InventoryItemId = coat.InventoryItemId,
                ActualLbsUsed = actualLbs,
                EstimatedLbs = estimated,
                VarianceLbs = variance,
                RecordedByUserId = userId,
                RecordedAt = DateTime.UtcNow,
                Notes = notes,
                CompanyId = companyId,
                CreatedAt = DateTime.UtcNow
            };

            _context.PowderUsageLogs.Add(log);
            // The coat update and the new log are persisted together in this single save.
            await _context.SaveChangesAsync();

            // For example, an estimate of 4 lb with an actual of 5 lb gives variance 1 and a
            // percentage of 1 / 4 × 100 = 25.
            var pct = estimated > 0 ? variance / estimated * 100 : 0;

            return new RecordUsageResultDto
            {
                Success = true,
                ActualLbs = actualLbs,
                EstimatedLbs = estimated,
                VarianceLbs = variance,
                VariancePct = pct
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error recording powder usage for coat {CoatId}", jobItemCoatId);
            return new RecordUsageResultDto { Success = false, ErrorMessage = "An error occurred saving the record." };
        }
    }

    // ── Low stock forecast ────────────────────────────────────────────────────

    private async Task<List<LowStockForecastDto>> GetLowStockForecastAsync(int companyId)
    {
        // Jobs in any status other than these codes count as active. The same list is repeated in
        // the reorder suggestions.
        var terminalStatuses = new[] { "COMPLETED", "DELIVERED", "CANCELLED" };
        var activeJobIds = await _context.Jobs
            .Include(j => j.JobStatus)
            .Where(j => !j.IsDeleted && j.CompanyId == companyId &&
                        !terminalStatuses.Contains(j.JobStatus.StatusCode))
            .Select(j => j.Id)
            .ToListAsync();

        // With no active jobs there is no demand, so the later queries are skipped.
        if (!activeJobIds.Any()) return [];

        // Only coats linked to an inventory item and carrying a positive estimate count. Grouping
        // and summing run in the database, one row per powder.
        var demand = await _context.JobItemCoats
            .Include(c => c.JobItem)
            .Where(c => !c.IsDeleted && c.CompanyId == companyId &&
                        c.InventoryItemId.HasValue &&
                        c.PowderToOrder.HasValue &&
                        c.PowderToOrder.Value > 0 &&
                        activeJobIds.Contains(c.JobItem.JobId))
            .GroupBy(c => c.InventoryItemId!.Value)
            .Select(g => new
            {
                InventoryItemId = g.Key,
                TotalDemandLbs = g.Sum(c => c.PowderToOrder!.Value),
                ActiveJobCount = g.Select(c => c.JobItem.JobId).Distinct().Count()
            })
            .ToListAsync();

        if (!demand.Any()) return [];

        var inventoryIds = demand.Select(d => d.InventoryItemId).ToList();
        // Soft-deleted inventory items are dropped here, and the inner join below then silently
        // discards their demand.
        var items = await _context.InventoryItems
            .Where(i => !i.IsDeleted && inventoryIds.Contains(i.Id))
            .ToListAsync();

        // Shortfall is demand minus stock, floored at 0. For example, 12 lb of demand against 5 lb
        // on hand gives a shortfall of 7 and marks the item at risk. Rows are sorted by largest
        // shortfall, then by lowest stock.
        return demand.Join(items, d => d.InventoryItemId, i => i.Id, (d, i) => new LowStockForecastDto
        {
            InventoryItemId = i.Id,
            Name = i.Name,
            ColorName = i.ColorName,
            ColorCode = i.ColorCode,
            Manufacturer = i.Manufacturer,
            CurrentStockLbs = i.QuantityOnHand,
            ScheduledDemandLbs = d.TotalDemandLbs,
            ReorderPoint = i.ReorderPoint,
            ReorderQuantity = i.ReorderQuantity,
            ShortfallLbs = Math.Max(0, d.TotalDemandLbs - i.QuantityOnHand),
            IsAtRisk = i.QuantityOnHand < d.TotalDemandLbs,
            IsBelowReorderPoint = i.QuantityOnHand <= i.ReorderPoint,
            ActiveJobCount = d.ActiveJobCount
        }).OrderByDescending(f => f.ShortfallLbs).ThenBy(f => f.CurrentStockLbs).ToList();
    }

    // ── Efficiency by SKU ─────────────────────────────────────────────────────

    private async Task<List<PowderEfficiencyDto>> GetEfficiencyBySkuAsync(int companyId)
    {
        // Only coats with a positive actual and a positive item surface area are loaded, which
        // keeps the coverage division below nonzero. Grouping and averaging then happen in memory.
        var data = await _context.JobItemCoats
            .Include(c => c.JobItem)
            .Include(c => c.InventoryItem)
            .Where(c => !c.IsDeleted && c.CompanyId == companyId &&
                        c.InventoryItemId.HasValue &&
                        c.ActualPowderUsedLbs.HasValue &&
                        c.ActualPowderUsedLbs.Value > 0 &&
                        c.JobItem.SurfaceAreaSqFt > 0)
            .ToListAsync();

        return data
            .GroupBy(c => c.InventoryItemId!.Value)
            .Select(g =>
            {
                // The group's first coat supplies the item's display data. Catalog coverage falls
                // back to 30 when the navigation or its value is null.
                var item = g.First();
                var catalogCoverage = item.InventoryItem?.CoverageSqFtPerLb ?? 30m;
                // Each sample is the total area coated divided by the powder used. For example, 10
                // sq ft × 6 pieces / 2 lb gives 30 sq ft per lb.
                var coverageSamples = g
                    .Select(c => c.JobItem.SurfaceAreaSqFt * c.JobItem.Quantity / c.ActualPowderUsedLbs!.Value)
                    .ToList();
                // This is a plain average of per-coat ratios, so a small coat weighs as much as a
                // large one.
                var actualAvg = coverageSamples.Average();
                // For example, a catalog figure of 30 with an actual average of 24 gives (24 − 30)
                // / 30 × 100 = −20%. Sorting ascending puts the least efficient powders first.
                var variancePct = catalogCoverage > 0
                    ? (actualAvg - catalogCoverage) / catalogCoverage * 100 : 0;

                return new PowderEfficiencyDto
                {
                    InventoryItemId = g.Key,
                    Name = item.InventoryItem?.Name ?? "Unknown",
                    ColorName = item.InventoryItem?.ColorName,
                    Manufacturer = item.InventoryItem?.Manufacturer,
                    CatalogCoverageSqFtPerLb = catalogCoverage,
                    ActualAvgCoverageSqFtPerLb = Math.Round(actualAvg, 2),
                    VariancePct = Math.Round(variancePct, 1),
                    SampleCount = g.Count(),
                    TotalEstimatedLbs = g.Sum(c => c.PowderToOrder ?? 0),
                    TotalActualLbs = g.Sum(c => c.ActualPowderUsedLbs ?? 0),
                    IsBelowSpec = actualAvg < catalogCoverage,
                    HasEnoughData = g.Count() >= 5
                };
            })
            .OrderBy(e => e.VariancePct)
            .ToList();
    }

    // ── Reorder suggestions ───────────────────────────────────────────────────

    private async Task<List<PowderReorderSuggestionDto>> GetReorderSuggestionsAsync(int companyId)
    {
        // The window covers jobs due within the next 30 days and also any active job that is
        // overdue or has no due date.
        var cutoff30 = DateTime.UtcNow.AddDays(30);
        var terminalStatuses = new[] { "COMPLETED", "DELIVERED", "CANCELLED" };

        var upcomingJobIds = await _context.Jobs
            .Include(j => j.JobStatus)
            .Where(j => !j.IsDeleted && j.CompanyId == companyId &&
                        !terminalStatuses.Contains(j.JobStatus.StatusCode) &&
                        (j.DueDate == null || j.DueDate <= cutoff30))
            .Select(j => j.Id)
            .ToListAsync();

        // Unlike the low-stock forecast, zero estimates are not excluded here, though they add
        // nothing to the sums.
        var pipelineDemand = await _context.JobItemCoats
            .Include(c => c.JobItem)
            .Where(c => !c.IsDeleted && c.CompanyId == companyId &&
                        c.InventoryItemId.HasValue &&
                        c.PowderToOrder.HasValue &&
                        upcomingJobIds.Contains(c.JobItem.JobId))
            .GroupBy(c => c.InventoryItemId!.Value)
            .Select(g => new
            {
                InventoryItemId = g.Key,
                DemandLbs = g.Sum(c => c.PowderToOrder!.Value)
            })
            .ToListAsync();

        // Only logs tied to an inventory item and recorded in the last six months feed the
        // historical average.
        var sixMonthsAgo = DateTime.UtcNow.AddMonths(-6);
        var historicalUsage = await _context.PowderUsageLogs
            .Where(l => !l.IsDeleted && l.CompanyId == companyId &&
                        l.InventoryItemId.HasValue &&
                        l.RecordedAt >= sixMonthsAgo)
            .GroupBy(l => l.InventoryItemId!.Value)
            .Select(g => new
            {
                InventoryItemId = g.Key,
                TotalLbs = g.Sum(l => l.ActualLbsUsed),
                JobCount = g.Select(l => l.JobId).Distinct().Count()
            })
            .ToListAsync();

        // Items appear if they have either upcoming demand or recent history, so a powder with
        // history but no scheduled jobs can still be suggested.
        var allInventoryIds = pipelineDemand.Select(p => p.InventoryItemId)
            .Union(historicalUsage.Select(h => h.InventoryItemId))
            .Distinct()
            .ToList();

        var items = await _context.InventoryItems
            .Where(i => !i.IsDeleted && allInventoryIds.Contains(i.Id))
            .ToListAsync();

        return items.Select(item =>
        {
            var demand = pipelineDemand.FirstOrDefault(p => p.InventoryItemId == item.Id);
            var hist = historicalUsage.FirstOrDefault(h => h.InventoryItemId == item.Id);
            // The six-month total is always divided by 6, even when the logs span a shorter
            // period.
            var avgMonthlyLbs = hist != null ? hist.TotalLbs / 6 : 0;
            var demandLbs = demand?.DemandLbs ?? 0;
            // The suggestion never falls below the configured reorder quantity. For example, 20 lb
            // of demand plus a 5 lb monthly average against 10 lb on hand gives 15, which a
            // reorder quantity of 25 raises to 25.
            var suggestedQty = Math.Max(demandLbs + avgMonthlyLbs - item.QuantityOnHand, item.ReorderQuantity);

            return new PowderReorderSuggestionDto
            {
                InventoryItemId = item.Id,
                Name = item.Name,
                ColorName = item.ColorName,
                Manufacturer = item.Manufacturer,
                CurrentStockLbs = item.QuantityOnHand,
                PipelineDemand30DaysLbs = demandLbs,
                HistoricalAvgMonthlyUsageLbs = Math.Round(avgMonthlyLbs, 2),
                SuggestedOrderQtyLbs = Math.Max(0, Math.Round(suggestedQty, 1)),
                ConfiguredReorderQty = item.ReorderQuantity,
                SampleJobCount = hist?.JobCount ?? 0,
                ConfidenceScore = hist != null ? Math.Min(1.0m, hist.JobCount / 50m) : 0m
            };
        })
        .Where(s => s.SuggestedOrderQtyLbs > 0)
        .OrderByDescending(s => s.ConfidenceScore)
        .ThenByDescending(s => s.SuggestedOrderQtyLbs)
        .ToList();
    }

    // ── Waste patterns ────────────────────────────────────────────────────────

    private async Task<List<WastePatternDto>> GetWastePatternsAsync(int companyId)
    {
        // Only overruns are included: logs whose variance exceeds 20% of a positive estimate, at
        // most 50, largest ratio first. For example, a 2 lb estimate with 0.5 lb variance is a 25%
        // overrun and is listed.
        return await _context.PowderUsageLogs
            .Include(l => l.Job)
            .Include(l => l.JobItem)
            .Include(l => l.JobItemCoat)
            .Include(l => l.InventoryItem)
            .Where(l => !l.IsDeleted && l.CompanyId == companyId &&
                        l.EstimatedLbs > 0 && l.VarianceLbs / l.EstimatedLbs > 0.20m)
            .OrderByDescending(l => l.VarianceLbs / l.EstimatedLbs)
            .Take(50)
            .Select(l => new WastePatternDto
            {
                JobId = l.JobId,
                JobNumber = l.Job.JobNumber,
                ItemDescription = l.JobItem.Description,
                CoatName = l.JobItemCoat.CoatName,
                InventoryItemName = l.InventoryItem != null ? l.InventoryItem.Name : null,
                Complexity = l.JobItem.Complexity,
                EstimatedLbs = l.EstimatedLbs,
                ActualLbs = l.ActualLbsUsed,
                OveragePct = l.EstimatedLbs > 0
                    ? Math.Round(l.VarianceLbs / l.EstimatedLbs * 100, 1)
                    : 0,
                JobDate = l.RecordedAt
            })
            .ToListAsync();
    }
}
