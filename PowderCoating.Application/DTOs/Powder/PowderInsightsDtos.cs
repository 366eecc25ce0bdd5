namespace PowderCoating.Application.DTOs.Powder;

/// <summary>
/// How many jobs have recorded powder actuals, against the thresholds for the deeper insight layers.
/// </summary>
public class PowderDataReadiness
{
    public int JobsWithActualData { get; set; }
    public int Layer3MinJobs { get; set; }
    public int Layer2MinJobs { get; set; }
    public bool IsLayer2Ready { get; set; }
    public bool IsLayer3Ready { get; set; }
    public int Layer3ProgressPercent { get; set; }
}

/// <summary>
/// The powder insights dashboard; lists stay empty until their layer is ready.
/// </summary>
public class PowderInsightsDashboardDto
{
    public PowderDataReadiness Readiness { get; set; } = new();
    public List<LowStockForecastDto> LowStockAlerts { get; set; } = new();
    public decimal TotalEstimatedPowderNeededLbs { get; set; }
    public int ActiveJobsNeedingPowder { get; set; }
    public List<PowderEfficiencyDto> EfficiencyBySku { get; set; } = new();
    public List<PowderReorderSuggestionDto> ReorderSuggestions { get; set; } = new();
    public List<WastePatternDto> WastePatterns { get; set; } = new();
}

/// <summary>
/// Estimated against actual powder for every coat of one job.
/// </summary>
public class JobPowderSummaryDto
{
    public int JobId { get; set; }
    public string JobNumber { get; set; } = string.Empty;
    public List<CoatPowderSummaryDto> Coats { get; set; } = new();
    public decimal TotalEstimatedLbs { get; set; }
    public decimal TotalActualLbs { get; set; }
    public decimal TotalVarianceLbs { get; set; }
    public bool HasAllActuals { get; set; }
}

/// <summary>
/// Estimated against actual powder for one coat.
/// </summary>
public class CoatPowderSummaryDto
{
    public int JobItemCoatId { get; set; }
    public int JobItemId { get; set; }
    public string ItemDescription { get; set; } = string.Empty;
    public string CoatName { get; set; } = string.Empty;
    public string? ColorName { get; set; }
    public string? InventoryItemName { get; set; }
    public decimal? EstimatedLbs { get; set; }
    public decimal? ActualLbs { get; set; }
    public decimal? VarianceLbs { get; set; }
    public decimal? VariancePct { get; set; }
    public bool IsRecorded { get; set; }
}

/// <summary>
/// Outcome of recording the actual powder used on a coat.
/// </summary>
public class RecordUsageResultDto
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public decimal ActualLbs { get; set; }
    public decimal EstimatedLbs { get; set; }
    public decimal VarianceLbs { get; set; }
    public decimal VariancePct { get; set; }
}

/// <summary>
/// A powder whose stock may not cover the demand of active jobs.
/// </summary>
public class LowStockForecastDto
{
    public int InventoryItemId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ColorName { get; set; }
    public string? ColorCode { get; set; }
    public string? Manufacturer { get; set; }
    public decimal CurrentStockLbs { get; set; }
    public decimal ScheduledDemandLbs { get; set; }
    public decimal ReorderPoint { get; set; }
    public decimal ReorderQuantity { get; set; }
    public decimal ShortfallLbs { get; set; }
    public bool IsAtRisk { get; set; }
    public bool IsBelowReorderPoint { get; set; }
    public int ActiveJobCount { get; set; }
}

/// <summary>
/// Catalog against actual coverage of one powder.
/// </summary>
public class PowderEfficiencyDto
{
    public int InventoryItemId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ColorName { get; set; }
    public string? Manufacturer { get; set; }
    public decimal CatalogCoverageSqFtPerLb { get; set; }
    public decimal ActualAvgCoverageSqFtPerLb { get; set; }
    public decimal VariancePct { get; set; }
    public int SampleCount { get; set; }
    public decimal TotalEstimatedLbs { get; set; }
    public decimal TotalActualLbs { get; set; }
    public bool IsBelowSpec { get; set; }
    public bool HasEnoughData { get; set; }
}

/// <summary>
/// A suggested powder order from pipeline demand and usage history.
/// </summary>
public class PowderReorderSuggestionDto
{
    public int InventoryItemId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ColorName { get; set; }
    public string? Manufacturer { get; set; }
    public decimal CurrentStockLbs { get; set; }
    public decimal PipelineDemand30DaysLbs { get; set; }
    public decimal HistoricalAvgMonthlyUsageLbs { get; set; }
    public decimal SuggestedOrderQtyLbs { get; set; }
    public decimal ConfiguredReorderQty { get; set; }
    public int SampleJobCount { get; set; }
    public decimal ConfidenceScore { get; set; }
}

/// <summary>
/// A recorded usage well above its estimate.
/// </summary>
public class WastePatternDto
{
    public int JobId { get; set; }
    public string JobNumber { get; set; } = string.Empty;
    public string ItemDescription { get; set; } = string.Empty;
    public string CoatName { get; set; } = string.Empty;
    public string? InventoryItemName { get; set; }
    public string? Complexity { get; set; }
    public decimal EstimatedLbs { get; set; }
    public decimal ActualLbs { get; set; }
    public decimal OveragePct { get; set; }
    public DateTime JobDate { get; set; }
}
