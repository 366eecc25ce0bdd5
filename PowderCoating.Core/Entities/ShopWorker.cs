/*
 * Describes a shop employee by name, role and contact details, with an active flag defaulting to
 * true and collections of the jobs, maintenance tasks and time entries assigned to them.
 */
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

public class ShopWorker : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public ShopWorkerRole Role { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public bool IsActive { get; set; } = true;
    public string? Notes { get; set; }

    public virtual ICollection<Job> AssignedJobs { get; set; } = new List<Job>();
    public virtual ICollection<MaintenanceRecord> AssignedMaintenanceTasks { get; set; } = new List<MaintenanceRecord>();
    public virtual ICollection<JobTimeEntry> TimeEntries { get; set; } = new List<JobTimeEntry>();
}
