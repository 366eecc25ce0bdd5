using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Represents a group of jobs cured together in a single oven run.
/// An oven batch can contain jobs from multiple customers.
/// </summary>
public class OvenBatch : BaseEntity
{
    /// <summary>
    /// Human-facing batch identifier, separate from the database key.
    /// </summary>
    public string BatchNumber { get; set; } = string.Empty;

    public int? EquipmentId { get; set; }
    /// <summary>
    /// Optional equipment record; OvenCostId is what sets max load and default cycle time.
    /// </summary>
    public virtual Equipment? Equipment { get; set; }

    /// <summary>
    /// Which oven/cost this batch runs in. The oven dictates max load and default cycle time.
    /// </summary>
    public int? OvenCostId { get; set; }
    /// <summary>
    /// Navigation for OvenCostId; null when the batch isn't tied to a costed oven.
    /// </summary>
    public virtual OvenCost? OvenCost { get; set; }

    /// <summary>
    /// Lifecycle state of the run; the scheduled and actual time fields record when it moved.
    /// </summary>
    public OvenBatchStatus Status { get; set; }

    /// <summary>
    /// Cure cycle length for this batch in minutes
    /// </summary>
    public int CycleMinutes { get; set; } = 45;

    /// <summary>
    /// Date batch is scheduled for curing
    /// </summary>
    public DateTime ScheduledDate { get; set; }

    /// <summary>
    /// Scheduled start time for this batch
    /// </summary>
    public DateTime? ScheduledStartTime { get; set; }

    /// <summary>
    /// Estimated end time for this batch
    /// </summary>
    public DateTime? EstimatedEndTime { get; set; }

    /// <summary>
    /// Actual start time when batch was loaded
    /// </summary>
    public DateTime? ActualStartTime { get; set; }

    /// <summary>
    /// Actual end time when cure completed
    /// </summary>
    public DateTime? ActualEndTime { get; set; }

    /// <summary>
    /// Total surface area of all jobs in this batch
    /// </summary>
    public decimal TotalSurfaceAreaSqFt { get; set; }

    /// <summary>
    /// Recommended cure temperature for this batch
    /// </summary>
    public decimal? CureTemperatureF { get; set; }

    /// <summary>
    /// Primary powder color for this batch (used for compatibility grouping)
    /// </summary>
    public string? PrimaryColorName { get; set; }

    /// <summary>
    /// Primary powder color code (used for matching)
    /// </summary>
    public string? PrimaryColorCode { get; set; }

    /// <summary>
    /// Whether AI recommended this batch
    /// </summary>
    public bool AiSuggested { get; set; }

    /// <summary>
    /// AI reasoning for suggestion (if applicable)
    /// </summary>
    public string? AiReasoningJson { get; set; }
    /// <summary>
    /// Free-form operator notes on the batch.
    /// </summary>
    public string? Notes { get; set; }

    // Navigation properties
    public virtual ICollection<OvenBatchItem> Items { get; set; } = new List<OvenBatchItem>();
}
