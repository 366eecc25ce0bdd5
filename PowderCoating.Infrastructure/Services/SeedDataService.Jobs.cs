using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Service for generating demo data for new companies.
/// </summary>
public partial class SeedDataService : ISeedDataService
{
    /// <summary>
    /// Seeds 50 demo jobs spread over the workflow by <see cref="StageForIndex"/>, each with one to
    /// three lines from <see cref="JobLineSeed"/>. Returns how many were added, or 0 when the
    /// company already has jobs or lacks status lookups, priority lookups or customers.
    /// </summary>
    private async Task<int> SeedJobsAsync(Company company)
    {
        var existingCount = await _context.Set<Job>()
            .IgnoreQueryFilters()
            .CountAsync(j => j.CompanyId == company.Id && !j.IsDeleted);

        if (existingCount > 0) return 0;

        var statusMap = await _context.Set<JobStatusLookup>()
            .IgnoreQueryFilters()
            .Where(s => s.CompanyId == company.Id && !s.IsDeleted)
            .ToDictionaryAsync(s => s.StatusCode, s => s.Id);
        var priorityMap = await _context.Set<JobPriorityLookup>()
            .IgnoreQueryFilters()
            .Where(p => p.CompanyId == company.Id && !p.IsDeleted)
            .ToDictionaryAsync(p => p.PriorityCode, p => p.Id);

        // The lookups must be seeded first; without them the indexers below would throw.
        if (statusMap.Count == 0 || priorityMap.Count == 0) return 0;

        // Ordered by Id so the i % Count round-robin gives each job the same customer on every run.
        var customers = await _context.Set<Customer>()
            .IgnoreQueryFilters()
            .Where(c => c.CompanyId == company.Id && !c.IsDeleted)
            .OrderBy(c => c.Id)
            .ToListAsync();

        if (customers.Count == 0) return 0;

        var now = DateTime.UtcNow;
        var prefix = $"JOB-{now:yy}{now.Month:D2}-";
        var jobs = new List<Job>();

        // StageForIndex covers indices 0 to 49, ending with DELIVERED, ON_HOLD and CANCELLED.
        for (int i = 0; i < 50; i++)
        {
            var stage = StageForIndex(i);
            var priority = PriorityForIndex(i);
            bool isRush = priority == "RUSH";
            // Jobs later in the workflow came in earlier: index 0 two days ago, index 49 ninety.
            var intakeDate = now.AddDays(-(2 + (int)(i * 1.8)));

            var items = new List<JobItem>();
            for (int j = 0; j < 1 + i % 3; j++)
            {
                var line = JobLineSeed(i, j);
                int qty = 1 + j % 2;
                // Priced from the labor minutes at 2.25 a minute, e.g. 40 minutes gives 90.00.
                var unitPrice = Math.Round(line.LaborMinutes * 2.25m, 2);
                items.Add(new JobItem
                {
                    Description = line.Description,
                    Quantity = qty,
                    ColorName = line.ColorList,
                    UnitPrice = unitPrice,
                    TotalPrice = unitPrice * qty,
                    RequiresSandblasting = line.FineBlasting,
                    RequiresMasking = line.MaskingRequired,
                    EstimatedMinutes = line.LaborMinutes,
                    CompanyId = company.Id,
                    CreatedAt = intakeDate
                });
            }

            // Every job carries a price, so the invoice seeder finds enough priced jobs.
            var total = items.Sum(it => it.TotalPrice);
            jobs.Add(new Job
            {
                JobNumber = $"{prefix}{i + 1:D4}",
                CustomerId = customers[i % customers.Count].Id,
                JobStatusId = statusMap[stage],
                JobPriorityId = priorityMap[priority],
                Description = items[0].Description,
                IntakeDate = intakeDate,
                DueDate = intakeDate.AddDays(isRush ? 3 : 14),
                // Work starts from IN_PREPARATION (index 11) on; indices 38 to 47 are finished.
                StartedDate = i >= 11 && stage != "CANCELLED" ? intakeDate.AddDays(1) : null,
                CompletedDate = i is >= 38 and <= 47 ? intakeDate.AddDays(isRush ? 3 : 10) : null,
                QuotedPrice = total,
                FinalPrice = total,
                IsRushJob = isRush,
                JobItems = items,
                CompanyId = company.Id,
                CreatedAt = intakeDate
            });
        }

        // All jobs and their lines go in one save, so either all are stored or none are.
        await _context.Set<Job>().AddRangeAsync(jobs);
        await _context.SaveChangesAsync();

        return jobs.Count;
    }

    /// <summary>
    /// Seeds job status history for a company with realistic progression patterns.
    /// </summary>
    private async Task<int> SeedJobStatusHistoryAsync(Company company)
    {
        // Check if job status history already exists for this company
        var existingHistory = await _context.Set<JobStatusHistory>()
            .IgnoreQueryFilters()
            .CountAsync(h => h.CompanyId == company.Id && !h.IsDeleted);

        // Any single non-deleted history row for the company makes the whole step a no-op, so jobs
        // added later never get history from this method.
        if (existingHistory > 0)
        {
            return 0; // History already exists
        }

        // Get the seeded jobs for this company (with status lookups to determine current status)
        var statusMap = await _context.Set<JobStatusLookup>()
            .IgnoreQueryFilters()
            .Where(s => s.CompanyId == company.Id)
            .ToDictionaryAsync(s => s.StatusCode, s => s.Id);

        // Ordering by Id keeps the order of the inserted history rows the same from run to run.
        var jobs = await _context.Set<Job>()
            .IgnoreQueryFilters()
            .Include(j => j.JobStatus)
            .Where(j => j.CompanyId == company.Id && !j.IsDeleted)
            .OrderBy(j => j.Id)
            .ToListAsync();

        // The status map is built from every lookup row, including soft-deleted ones, while jobs
        // are limited to non-deleted rows.
        if (jobs.Count == 0 || statusMap.Count == 0)
        {
            return 0; // No jobs or status lookups to create history for
        }

        // Define the standard workflow path
        var workflowPath = new[]
        {
            "PENDING", "QUOTED", "APPROVED", "IN_PREPARATION",
            "SANDBLASTING", "MASKING_TAPING", "CLEANING", "IN_OVEN",
            "COATING", "CURING", "QUALITY_CHECK", "COMPLETED",
            "READY_FOR_PICKUP", "DELIVERED"
        };

        // Each index must match the position of its code in workflowPath, because the counts
        // passed to Take are based on these values.
        var workflowIndices = new Dictionary<string, int>
        {
            { "PENDING", 0 }, { "QUOTED", 1 }, { "APPROVED", 2 }, { "IN_PREPARATION", 3 },
            { "SANDBLASTING", 4 }, { "MASKING_TAPING", 5 }, { "CLEANING", 6 }, { "IN_OVEN", 7 },
            { "COATING", 8 }, { "CURING", 9 }, { "QUALITY_CHECK", 10 }, { "COMPLETED", 11 },
            { "READY_FOR_PICKUP", 12 }, { "DELIVERED", 13 }
        };

        var history = new List<JobStatusHistory>();
        var now = DateTime.UtcNow;

        foreach (var job in jobs)
        {
            // This assumes every loaded job has its JobStatus populated by the Include; a job with
            // no status row would throw here.
            var currentStatus = job.JobStatus.StatusCode;
            string[] stepsToShow;

            // Determine which steps to show based on current status
            if (currentStatus == "ON_HOLD")
            {
                // Show steps up to QUALITY_CHECK, then ON_HOLD
                var steps = new List<string>();
                // Takes indices 0 through 10, so an ON_HOLD job shows 11 workflow steps ending at
                // QUALITY_CHECK, followed by the hold.
                steps.AddRange(workflowPath.Take(workflowIndices["QUALITY_CHECK"] + 1));
                steps.Add("ON_HOLD");
                stepsToShow = steps.ToArray();
            }
            else if (currentStatus == "CANCELLED")
            {
                // Show basic steps, then CANCELLED
                stepsToShow = new[] { "PENDING", "QUOTED", "APPROVED", "IN_PREPARATION", "CANCELLED" };
            }
            else if (workflowIndices.ContainsKey(currentStatus))
            {
                // Normal workflow - show all steps up to current
                var endIndex = workflowIndices[currentStatus];
                // Take includes the current status itself, so a job at PENDING gets one step and
                // therefore no transitions.
                stepsToShow = workflowPath.Take(endIndex + 1).ToArray();
            }
            else
            {
                // Unknown status - just show PENDING to current
                stepsToShow = new[] { "PENDING", currentStatus };
            }

            // Create status transitions
            var transitionCount = stepsToShow.Length - 1;
            // A single-step path (only PENDING) produces no rows for that job.
            if (transitionCount > 0)
            {
                for (int i = 0; i < transitionCount; i++)
                {
                    var fromStatusCode = stepsToShow[i];
                    var toStatusCode = stepsToShow[i + 1];

                    // A transition is skipped when either code has no lookup row for this company,
                    // which leaves a gap in the chain rather than failing the whole seed.
                    if (statusMap.TryGetValue(fromStatusCode, out var fromId) &&
                        statusMap.TryGetValue(toStatusCode, out var toId))
                    {
                        // Calculate a realistic timestamp (staggered by step index)
                        var hoursOffset = (i + 1) * 6; // 6 hours between each transition
                        // The first transition lands 6 hours after the job was created and each
                        // later one 6 hours after that, so a job at COATING (8 transitions) spans
                        // 48 hours from CreatedAt.
                        var changeDate = job.CreatedAt.AddHours(hoursOffset);

                        // If change date is past its slot before now, adjust it
                        if (changeDate > now.AddMinutes(-(transitionCount - i) * 10))
                        {
                            // Pulls a late timestamp back to its slot shortly before now, keeping
                            // transitions in order: each earlier step's slot is 10 minutes further
                            // back. Example: 5 transitions, step i=2 gives now minus 30 minutes
                            // and i=4 gives now minus 10 minutes. Steps earlier than their slot
                            // keep their offset from CreatedAt, so they stay before the later ones.
                            changeDate = now.AddMinutes(-(transitionCount - i) * 10);
                        }

                        // CreatedAt is set to the same time as ChangedDate so the history reads
                        // the same whichever of the two columns is used for sorting.
                        history.Add(new JobStatusHistory
                        {
                            JobId = job.Id,
                            FromStatusId = fromId,
                            ToStatusId = toId,
                            ChangedDate = changeDate,
                            Notes = null,
                            CompanyId = company.Id,
                            CreatedAt = changeDate // Set CreatedAt to match ChangedDate
                        });
                    }
                }
            }
        }

        // Returning early avoids a SaveChanges call with nothing pending.
        if (history.Count == 0)
        {
            return 0; // No history to create
        }

        await _context.Set<JobStatusHistory>().AddRangeAsync(history);
        await _context.SaveChangesAsync();

        // The count returned covers only the rows actually written, which can be fewer than the
        // number of planned transitions.
        return history.Count;
    }
    /// <summary>
    /// Seeds the 16 job workflow statuses. SeedJobStatusHistoryAsync looks these up by StatusCode,
    /// so a code renamed here also has to be renamed in its workflow arrays.
    /// </summary>
    private async Task<int> SeedJobStatusLookupsAsync(Company company)
    {
        // Check if job status lookups already exist for this company to avoid duplicate key errors
        var existingCount = await _context.Set<JobStatusLookup>()
            .IgnoreQueryFilters()
            .CountAsync(s => s.CompanyId == company.Id && !s.IsDeleted);

        // We expect 16 status lookups to be seeded
        if (existingCount >= 16)
        {
            return 0; // Already seeded
        }

        // The set has to stay at 16 entries to match the skip threshold above. If fewer than 16
        // live rows exist, only the codes the company lacks are inserted.
        var statuses = new List<JobStatusLookup>
        {
            new() { StatusCode = "PENDING", DisplayName = "Pending", DisplayOrder = 1, ColorClass = "secondary", IconClass = "bi-clock", IsActive = true, IsSystemDefined = true, IsTerminalStatus = false, IsWorkInProgressStatus = false, WorkflowCategory = "Pre-Production", Description = "Job has been created and is awaiting approval", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "QUOTED", DisplayName = "Quoted", DisplayOrder = 2, ColorClass = "info", IconClass = "bi-file-text", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = false, WorkflowCategory = "Pre-Production", Description = "Quote has been generated for this job", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "APPROVED", DisplayName = "Approved", DisplayOrder = 3, ColorClass = "primary", IconClass = "bi-check-circle", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = false, WorkflowCategory = "Pre-Production", Description = "Job has been approved and is ready to start", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "IN_PREPARATION", DisplayName = "In Preparation", DisplayOrder = 4, ColorClass = "warning", IconClass = "bi-tools", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = true, WorkflowCategory = "Production", Description = "Job is being prepared for processing", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "SANDBLASTING", DisplayName = "Sandblasting", DisplayOrder = 5, ColorClass = "warning", IconClass = "bi-wind", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = true, WorkflowCategory = "Production", Description = "Surface preparation in progress", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "MASKING_TAPING", DisplayName = "Masking/Taping", DisplayOrder = 6, ColorClass = "warning", IconClass = "bi-scissors", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = true, WorkflowCategory = "Production", Description = "Masking areas that should not be coated", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "CLEANING", DisplayName = "Cleaning", DisplayOrder = 7, ColorClass = "warning", IconClass = "bi-droplet", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = true, WorkflowCategory = "Production", Description = "Final cleaning before coating", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "IN_OVEN", DisplayName = "In Oven", DisplayOrder = 8, ColorClass = "warning", IconClass = "bi-thermometer-half", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = true, WorkflowCategory = "Production", Description = "Parts are being pre-heated", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "COATING", DisplayName = "Coating", DisplayOrder = 9, ColorClass = "warning", IconClass = "bi-paint-bucket", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = true, WorkflowCategory = "Production", Description = "Applying powder coating", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "CURING", DisplayName = "Curing", DisplayOrder = 10, ColorClass = "warning", IconClass = "bi-fire", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = true, WorkflowCategory = "Production", Description = "Curing the powder coating in the oven", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "QUALITY_CHECK", DisplayName = "Quality Check", DisplayOrder = 11, ColorClass = "info", IconClass = "bi-search", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = true, WorkflowCategory = "Post-Production", Description = "Quality inspection in progress", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "COMPLETED", DisplayName = "Completed", DisplayOrder = 12, ColorClass = "success", IconClass = "bi-check2-all", IsActive = true, IsSystemDefined = true, IsTerminalStatus = true, IsWorkInProgressStatus = false, WorkflowCategory = "Post-Production", Description = "Job work is completed", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "READY_FOR_PICKUP", DisplayName = "Ready for Pickup", DisplayOrder = 13, ColorClass = "success", IconClass = "bi-box-seam", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = false, WorkflowCategory = "Post-Production", Description = "Job is ready for customer pickup", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "DELIVERED", DisplayName = "Delivered", DisplayOrder = 14, ColorClass = "success", IconClass = "bi-truck", IsActive = true, IsSystemDefined = false, IsTerminalStatus = true, IsWorkInProgressStatus = false, WorkflowCategory = "Post-Production", Description = "Job has been delivered to customer", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "ON_HOLD", DisplayName = "On Hold", DisplayOrder = 15, ColorClass = "dark", IconClass = "bi-pause-circle", IsActive = true, IsSystemDefined = false, IsTerminalStatus = false, IsWorkInProgressStatus = false, WorkflowCategory = "Other", Description = "Job has been paused", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "CANCELLED", DisplayName = "Cancelled", DisplayOrder = 16, ColorClass = "danger", IconClass = "bi-x-circle", IsActive = true, IsSystemDefined = true, IsTerminalStatus = true, IsWorkInProgressStatus = false, WorkflowCategory = "Other", Description = "Job has been cancelled", CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        };

        // Codes the company already holds are left out, deleted ones too: the unique index on
        // (CompanyId, StatusCode) counts soft-deleted rows.
        var existingCodes = await _context.Set<JobStatusLookup>().IgnoreQueryFilters()
            .Where(s => s.CompanyId == company.Id).Select(s => s.StatusCode).ToListAsync();
        statuses.RemoveAll(s => existingCodes.Contains(s.StatusCode));

        // Every row shares one timestamp per entry. All rows are saved in one SaveChanges call, so
        // a failure stores none of them.
        await _context.Set<JobStatusLookup>().AddRangeAsync(statuses);
        await _context.SaveChangesAsync();

        return statuses.Count;
    }

    /// <summary>
    /// Seeds job priority lookups for a company.
    /// </summary>
    private async Task<int> SeedJobPriorityLookupsAsync(Company company)
    {
        // Soft-deleted rows are not counted, but their codes are not inserted again below.
        var existingCount = await _context.Set<JobPriorityLookup>()
            .IgnoreQueryFilters()
            .CountAsync(p => p.CompanyId == company.Id && !p.IsDeleted);

        // We expect 5 priority lookups
        if (existingCount >= 5)
        {
            return 0; // Already seeded
        }

        // The entry count must stay at least 5 to match the threshold above, or this method would
        // insert on every call.
        var priorities = new List<JobPriorityLookup>
        {
            new() { PriorityCode = "LOW", DisplayName = "Low", DisplayOrder = 1, ColorClass = "secondary", IconClass = "bi-arrow-down", IsActive = true, IsSystemDefined = false, Description = "Low priority - no rush", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { PriorityCode = "NORMAL", DisplayName = "Normal", DisplayOrder = 2, ColorClass = "info", IconClass = "bi-dash", IsActive = true, IsSystemDefined = false, Description = "Normal priority - standard turnaround", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { PriorityCode = "HIGH", DisplayName = "High", DisplayOrder = 3, ColorClass = "warning", IconClass = "bi-arrow-up", IsActive = true, IsSystemDefined = false, Description = "High priority - expedited processing", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { PriorityCode = "URGENT", DisplayName = "Urgent", DisplayOrder = 4, ColorClass = "danger", IconClass = "bi-exclamation-triangle", IsActive = true, IsSystemDefined = false, Description = "Urgent - requires immediate attention", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { PriorityCode = "RUSH", DisplayName = "Rush", DisplayOrder = 5, ColorClass = "danger", IconClass = "bi-lightning", IsActive = true, IsSystemDefined = false, Description = "Rush order - top priority", CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        };

        // Codes the company already holds are left out, deleted ones too: the unique index on
        // (CompanyId, PriorityCode) counts soft-deleted rows.
        var existingCodes = await _context.Set<JobPriorityLookup>().IgnoreQueryFilters()
            .Where(p => p.CompanyId == company.Id).Select(p => p.PriorityCode).ToListAsync();
        priorities.RemoveAll(p => existingCodes.Contains(p.PriorityCode));

        await _context.Set<JobPriorityLookup>().AddRangeAsync(priorities);
        await _context.SaveChangesAsync();

        return priorities.Count;
    }

    /// <summary>
    /// Seeds default quote status lookups for a company if they don't already exist.
    /// </summary>
    private async Task<int> SeedQuoteStatusLookupsAsync(Company company)
    {
        // Check if quote status lookups already exist for this company to avoid duplicate key errors
        var existingCount = await _context.Set<QuoteStatusLookup>()
            .IgnoreQueryFilters()
            .CountAsync(s => s.CompanyId == company.Id && !s.IsDeleted);

        // With 7 or more rows, nothing new is inserted. Only the REJECTED flag is corrected, so
        // companies seeded before IsRejectedStatus existed still pick it up.
        if (existingCount >= 7)
        {
            // Patch up an existing Rejected lookup that isn't marked as a rejected status
            var rejected = await _context.Set<QuoteStatusLookup>()
                .IgnoreQueryFilters()
                .FirstOrDefaultAsync(s => s.CompanyId == company.Id && s.StatusCode == "REJECTED" && !s.IsDeleted);
            // SaveChanges runs only when the flag actually changes, which keeps repeated calls
            // free of writes.
            if (rejected != null && !rejected.IsRejectedStatus)
            {
                rejected.IsRejectedStatus = true;
                await _context.SaveChangesAsync();
            }
            // Returns 0 even when the REJECTED row was patched, because the count covers inserted
            // rows only.
            return 0; // Already seeded
        }

        // Only REJECTED sets IsRejectedStatus. The other entries leave it at the entity's default,
        // so exactly one status is treated as rejected.
        var statuses = new List<QuoteStatusLookup>
        {
            new() { StatusCode = "DRAFT", DisplayName = "Draft", DisplayOrder = 1, ColorClass = "secondary", IconClass = "bi-pencil", IsActive = true, IsSystemDefined = true, IsDraftStatus = true, IsApprovedStatus = false, IsConvertedStatus = false, Description = "Quote is being prepared", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "SENT", DisplayName = "Sent", DisplayOrder = 2, ColorClass = "info", IconClass = "bi-send", IsActive = true, IsSystemDefined = false, IsDraftStatus = false, IsApprovedStatus = false, IsConvertedStatus = false, Description = "Quote has been sent to customer", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "APPROVED", DisplayName = "Approved", DisplayOrder = 3, ColorClass = "success", IconClass = "bi-check-circle", IsActive = true, IsSystemDefined = true, IsDraftStatus = false, IsApprovedStatus = true, IsConvertedStatus = false, Description = "Quote has been approved by customer", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "REJECTED", DisplayName = "Rejected", DisplayOrder = 4, ColorClass = "danger", IconClass = "bi-x-circle", IsActive = true, IsSystemDefined = false, IsDraftStatus = false, IsApprovedStatus = false, IsRejectedStatus = true, IsConvertedStatus = false, Description = "Quote has been rejected by customer", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "EXPIRED", DisplayName = "Expired", DisplayOrder = 5, ColorClass = "warning", IconClass = "bi-clock-history", IsActive = true, IsSystemDefined = false, IsDraftStatus = false, IsApprovedStatus = false, IsConvertedStatus = false, Description = "Quote has passed its expiration date", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "CONVERTED", DisplayName = "Converted", DisplayOrder = 6, ColorClass = "primary", IconClass = "bi-arrow-right-circle", IsActive = true, IsSystemDefined = true, IsDraftStatus = false, IsApprovedStatus = false, IsConvertedStatus = true, Description = "Quote has been converted to a job", CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { StatusCode = "REVISED", DisplayName = "Revised", DisplayOrder = 7, ColorClass = "info", IconClass = "bi-arrow-repeat", IsActive = true, IsSystemDefined = false, IsDraftStatus = false, IsApprovedStatus = false, IsConvertedStatus = false, Description = "Quote has been revised", CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        };

        // As with the job statuses, a partial set of fewer than 7 rows gets only the codes it lacks;
        // the unique index on (CompanyId, StatusCode) counts soft-deleted rows too.
        var existingCodes = await _context.Set<QuoteStatusLookup>().IgnoreQueryFilters()
            .Where(s => s.CompanyId == company.Id).Select(s => s.StatusCode).ToListAsync();
        statuses.RemoveAll(s => existingCodes.Contains(s.StatusCode));
        await _context.Set<QuoteStatusLookup>().AddRangeAsync(statuses);
        await _context.SaveChangesAsync();

        return statuses.Count;
    }
}
