/*
 * Seeds demo appointments for one company by placing up to 50 of them on upcoming weekdays.
 * Appointment types, statuses, customers, jobs and active users are read from that company's
 * existing data. A fixed-seed Random picks the values, so the same input data gives the same
 * appointments. All rows are saved in one batch through the shared _context.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

public partial class SeedDataService : ISeedDataService
{
    /// <summary>
    /// Returns how many appointments were added, or 0 when seeding is skipped.
    /// </summary>
    private async Task<int> SeedAppointmentsAsync(Company company)
    {
        // Skip if this company already has a reasonable number of appointments
        var existingCount = await _context.Set<Appointment>()
            .IgnoreQueryFilters()
            .CountAsync(a => a.CompanyId == company.Id && !a.IsDeleted);
        // A company with 10 or more live appointments is left untouched, so repeated runs do not
        // keep adding rows.
        if (existingCount >= 10) return 0;

        // Global query filters are bypassed here, which is why each query filters by company and
        // deletion explicitly.
        var appointmentTypes = await _context.Set<AppointmentTypeLookup>().IgnoreQueryFilters()
            .Where(t => t.CompanyId == company.Id)
            .OrderBy(t => t.DisplayOrder)
            .ToListAsync();
        var appointmentStatuses = await _context.Set<AppointmentStatusLookup>().IgnoreQueryFilters()
            .Where(s => s.CompanyId == company.Id)
            .OrderBy(s => s.DisplayOrder)
            .ToListAsync();
        var customers = await _context.Set<Customer>().IgnoreQueryFilters()
            .Where(c => c.CompanyId == company.Id && !c.IsDeleted)
            .OrderBy(c => c.Id)
            .ToListAsync();
        var jobs = await _context.Set<Job>().IgnoreQueryFilters()
            .Where(j => j.CompanyId == company.Id && !j.IsDeleted)
            .OrderBy(j => j.Id)
            .ToListAsync();
        var users = await _context.Set<ApplicationUser>()
            .Where(u => u.CompanyId == company.Id && u.IsActive)
            .OrderBy(u => u.Id)
            .ToListAsync();

        // Types, statuses and customers are required to build an appointment. Jobs and users may
        // be empty, and the loop checks for them before use.
        if (!appointmentTypes.Any() || !appointmentStatuses.Any() || !customers.Any())
            return 0;

        // Every rng call below draws from one sequence, so adding, removing or reordering a call
        // changes all values generated after it.
        var rng = new Random(42); // deterministic

        var appointments = new List<Appointment>();
        var today = DateTime.Today;

        // Distribute up to 50 appointments across the upcoming working days
        var titleMap = new Dictionary<string, string[]>
        {
            ["DROP_OFF"] = new[] { "Customer Drop-Off", "Parts Delivery", "Item Drop-Off", "Material Drop-Off" },
            ["PICK_UP"]  = new[] { "Customer Pick-Up", "Collection Appointment", "Order Pick-Up", "Completed Items Pick-Up" },
            ["CONSULTATION"] = new[] { "Quote Discussion", "Project Consultation", "Initial Consultation", "Color Selection Meeting" },
            ["JOB_WORK"] = new[] { "Sandblasting Session", "Coating Work", "Quality Inspection", "Final Finishing" }
        };

        // First throws if the company lacks a status with this code, which stops the whole seeding
        // call.
        var scheduledStatus = appointmentStatuses.First(s => s.StatusCode == "SCHEDULED").Id;
        var confirmedStatus = appointmentStatuses.First(s => s.StatusCode == "CONFIRMED").Id;

        int totalPlaced = 0;
        int daysOffset = 0;
        DateTime anchorDate = today;

        // The loop stops after 50 appointments or 90 calendar days. Roughly 64 weekdays at an
        // average of two per day is normally enough to reach 50.
        while (totalPlaced < 50 && daysOffset < 90)
        {
            // An offset of 0 means today itself can receive appointments.
            anchorDate = today.AddDays(daysOffset);
            daysOffset++;

            // Skip Saturday (6) and Sunday (0) for business-hours realism
            if (anchorDate.DayOfWeek == DayOfWeek.Saturday || anchorDate.DayOfWeek == DayOfWeek.Sunday)
                continue;

            // 1-3 appointments per working day
            int perDay = rng.Next(1, 4);
            for (int i = 0; i < perDay && totalPlaced < 50; i++)
            {
                var type = appointmentTypes[rng.Next(appointmentTypes.Count)];
                var customer = customers[rng.Next(customers.Count)];
                // Hours 8–16 and quarter-hour minutes give start times from 08:00 to 16:45. With
                // the longest duration of 120 minutes, the latest end is 18:45.
                int hour = rng.Next(8, 17);
                int minute = rng.Next(0, 4) * 15;
                // Only the calendar date comes from local DateTime.Today. The start is then
                // stamped as UTC.
                var start = new DateTime(anchorDate.Year, anchorDate.Month, anchorDate.Day, hour, minute, 0, DateTimeKind.Utc);
                int duration = rng.Next(1, 5) * 30; // 30min - 2hrs
                var end = start.AddMinutes(duration);

                // About 80% of appointments get SCHEDULED and the rest CONFIRMED.
                var statusId = rng.Next(100) < 80 ? scheduledStatus : confirmedStatus;

                // The indexer throws if a type code is not one of the four keys in titleMap.
                var titles = titleMap[type.TypeCode];
                var title = $"{customer.CompanyName} - {titles[rng.Next(titles.Length)]}";

                int? jobId = null;
                if (jobs.Any())
                {
                    // JOB_WORK appointments link to a job 40% of the time, other types 20%.
                    int jobChance = type.TypeCode == "JOB_WORK" ? 40 : 20;
                    if (rng.Next(100) < jobChance)
                    {
                        jobId = jobs[rng.Next(jobs.Count)].Id;
                    }
                }

                string? assignedUserId = null;
                if (users.Any() && rng.Next(100) < 50)
                {
                    assignedUserId = users[rng.Next(users.Count)].Id;
                }

                string? location = null;
                if (rng.Next(100) < 60)
                {
                    string[] locations = new[] { "Main Office", "Loading Dock", "Shop Floor", "Coating Area", "Reception" };
                    location = locations[rng.Next(locations.Length)];
                }

                // The number combines the anchor day's yyMM with a running count that does not
                // reset each month, so the fifth appointment ends in 0005.
                var appt = new Appointment
                {
                    AppointmentNumber = $"APT-{anchorDate:yyMM}-{totalPlaced + 1:D4}",
                    CustomerId = customer.Id,
                    JobId = jobId,
                    AppointmentStatusId = statusId,
                    AppointmentTypeId = type.Id,
                    AssignedUserId = assignedUserId,
                    Title = title,
                    Description = rng.Next(100) < 40 ? $"Scheduled appointment for {type.DisplayName.ToLower()}" : null,
                    ScheduledStartTime = start,
                    ScheduledEndTime = end,
                    IsAllDay = false,
                    Location = location,
                    IsReminderEnabled = rng.Next(100) < 70,
                    ReminderMinutesBefore = 30,
                    Notes = rng.Next(100) < 30 ? "Auto-generated demo appointment" : null,
                    CompanyId = company.Id,
                    CreatedAt = DateTime.UtcNow
                };

                appointments.Add(appt);
                totalPlaced++;
            }
        }

        // All appointments are added and saved together in one SaveChangesAsync call.
        await _context.Set<Appointment>().AddRangeAsync(appointments);
        await _context.SaveChangesAsync();
        return appointments.Count;
    }
}
