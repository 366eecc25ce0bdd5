namespace PowderCoating.Core.Entities;

/// <summary>
/// One worker's recorded time against a job for a given day + production stage.
/// Stage carries the workflow phase: "Blasting", "Prepping", "Spraying", "Wipe Down",
/// "Hand Spraying", "Unracking", "Quality Control", "Packaging", etc.
/// Stage may be null for general time entries that aren't tied to a specific step.
/// </summary>
public class JobTimeEntry : BaseEntity
{
    public int JobId { get; set; }
    public virtual Job? Job { get; set; }

    public int ShopWorkerId { get; set; }
    public virtual ShopWorker? Worker { get; set; }

    /// <summary>
    /// Day the hours belong to; the time of day is not used to split entries.
    /// </summary>
    public DateTime WorkDate { get; set; }
    /// <summary>
    /// Decimal hours, so 1.5 means ninety minutes.
    /// </summary>
    public decimal HoursWorked { get; set; }
    /// <summary>
    /// Free text, not a lookup; null means general time not tied to a step.
    /// </summary>
    public string? Stage { get; set; }
    public string? Notes { get; set; }
}
