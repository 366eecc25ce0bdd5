namespace PowderCoating.Application.DTOs.Scheduling;

/// <summary>
/// The coats waiting for the oven and the ovens available, handed to the AI batch scheduler.
/// </summary>
public class BatchSchedulingRequest
{
    public List<SchedulingJobItem> Jobs { get; set; } = new();
    public List<SchedulingOvenInfo> Ovens { get; set; } = new();
    public DateTime ScheduleFromDate { get; set; }
    /// <summary>
    /// maximize_throughput, minimize_lateness or minimize_color_changes.
    /// </summary>
    public string OptimizationGoal { get; set; } = string.Empty;
}

/// <summary>
/// One coat of one job item waiting for the oven.
/// </summary>
public class SchedulingJobItem
{
    public int JobId { get; set; }
    public int JobItemId { get; set; }
    public int JobItemCoatId { get; set; }
    public string JobNumber { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? ColorName { get; set; }
    public string? ColorCode { get; set; }
    public decimal SurfaceAreaSqFt { get; set; }
    public int Quantity { get; set; }
    /// <summary>
    /// SurfaceAreaSqFt × Quantity.
    /// </summary>
    public decimal TotalSqFt { get; set; }
    public int Sequence { get; set; }
    public string CoatName { get; set; } = string.Empty;
    public decimal? CureTemperatureF { get; set; }
    public string Priority { get; set; } = string.Empty;
    public DateTime? DueDate { get; set; }
    public bool AlreadyBaked { get; set; }
}

/// <summary>
/// An oven the scheduler may fill.
/// </summary>
public class SchedulingOvenInfo
{
    public int OvenId { get; set; }
    public string OvenName { get; set; } = string.Empty;
    public decimal? MaxLoadSqFt { get; set; }
    public int? OvenCycleMinutes { get; set; }
}

/// <summary>
/// The AI's suggested oven batches.
/// </summary>
public class BatchScheduleSuggestion
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string Summary { get; set; } = string.Empty;
    public List<string> Warnings { get; set; } = new();
    public List<SuggestedBatch> Batches { get; set; } = new();
}

/// <summary>
/// One suggested oven load.
/// </summary>
public class SuggestedBatch
{
    public string BatchName { get; set; } = string.Empty;
    public int EquipmentId { get; set; }
    public string OvenName { get; set; } = string.Empty;
    /// <summary>
    /// HH:mm.
    /// </summary>
    public string? SuggestedStartTime { get; set; }
    public int EstimatedCycleMinutes { get; set; }
    public decimal? CureTemperatureF { get; set; }
    public decimal EstimatedSqFt { get; set; }
    public decimal CapacityUtilization { get; set; }
    public string? PrimaryColorName { get; set; }
    public string? PrimaryColorCode { get; set; }
    public string Rationale { get; set; } = string.Empty;
    public List<SuggestedBatchItem> Items { get; set; } = new();
}

/// <summary>
/// One coat pass placed in a suggested batch.
/// </summary>
public class SuggestedBatchItem
{
    public int JobId { get; set; }
    public int JobItemId { get; set; }
    public int JobItemCoatId { get; set; }
    public string JobNumber { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? ColorName { get; set; }
    public string? ColorCode { get; set; }
    public decimal SurfaceAreaSqFt { get; set; }
    public int CoatPassNumber { get; set; }
    public string CoatName { get; set; } = string.Empty;
    public string Priority { get; set; } = string.Empty;
}
