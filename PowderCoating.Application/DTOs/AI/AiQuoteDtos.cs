namespace PowderCoating.Application.DTOs.AI;

/// <summary>
/// What the user tells the AI estimator about an item, and the conversation so far on a follow-up.
/// </summary>
public class AiAnalyzeItemRequest
{
    public List<AiConversationTurn>? ConversationHistory { get; set; }
    public string? FollowUpAnswer { get; set; }
    public string? MaterialType { get; set; }
    public decimal? EstimatedWeightLbs { get; set; }
    public string ReferenceDimension { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public string? DesiredColor { get; set; }
    public int CoatCount { get; set; }
}

/// <summary>
/// One turn of an AI estimate conversation; Role is "user" or "assistant".
/// </summary>
public class AiConversationTurn
{
    public string Role { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
}

/// <summary>
/// The AI estimate of one item, or its follow-up question.
/// </summary>
public class AiAnalyzeItemResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public bool NeedsFollowUp { get; set; }
    public string? FollowUpQuestion { get; set; }
    public int FollowUpRound { get; set; }
    public List<AiConversationTurn> ConversationHistory { get; set; } = new();
    public string Description { get; set; } = string.Empty;
    public decimal SurfaceAreaSqFt { get; set; }
    public string Complexity { get; set; } = string.Empty;
    public int EstimatedMinutes { get; set; }
    public string? AiReasoning { get; set; }
    public string Confidence { get; set; } = string.Empty;
    public decimal EstimatedUnitPrice { get; set; }
    public decimal EstimatedTotal { get; set; }
    public decimal PowderCostPerLb { get; set; }
    public decimal CoverageSqFtPerLb { get; set; }
    public decimal TransferEfficiency { get; set; }
    public List<string>? Tags { get; set; }
    public AiPricingBreakdown? Breakdown { get; set; }
}

/// <summary>
/// How the estimated unit price was built up from the company's operating costs.
/// </summary>
public class AiPricingBreakdown
{
    public decimal SurfaceAreaSqFt { get; set; }
    public decimal PowderLbsPerCoat { get; set; }
    public decimal PowderCostPerLb { get; set; }
    public int CoatCount { get; set; }
    public decimal MaterialCost { get; set; }
    public decimal ConsumablesCost { get; set; }
    public int EstimatedMinutes { get; set; }
    public int MaterialMinMinutes { get; set; }
    public bool MinFloorApplied { get; set; }
    public decimal LaborRatePerHour { get; set; }
    public decimal LaborCost { get; set; }
    public int OvenCycleMinutes { get; set; }
    public decimal OvenRatePerHour { get; set; }
    public decimal OvenCost { get; set; }
    public bool RequiresPreheat { get; set; }
    public int PreheatMinutes { get; set; }
    public decimal PreheatCost { get; set; }
    public decimal SubtotalBeforeComplexity { get; set; }
    public string Complexity { get; set; } = string.Empty;
    public decimal ComplexityPercent { get; set; }
    public decimal ComplexityCharge { get; set; }
    public decimal SubtotalBeforeMarkup { get; set; }
    public decimal MarkupPercent { get; set; }
    public decimal MarkupAmount { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal SimplePercent { get; set; }
    public decimal ModeratePercent { get; set; }
    public decimal ComplexPercent { get; set; }
    public decimal ExtremePercent { get; set; }
    public decimal CoverageSqFtPerLb { get; set; }
    public decimal TransferEfficiency { get; set; }
}

/// <summary>
/// Company-specific calibration for the AI estimator: a shop profile and items it has accepted before.
/// </summary>
public class CompanyAiContext
{
    public string? ProfileText { get; set; }
    public List<AiCalibrationExample> AcceptedExamples { get; set; } = new();
}

/// <summary>
/// A previously priced and accepted item; Tags is comma-separated.
/// </summary>
public class AiCalibrationExample
{
    public string Description { get; set; } = string.Empty;
    public string? Tags { get; set; }
    public decimal SurfaceAreaSqFt { get; set; }
    public string Complexity { get; set; } = string.Empty;
    public int EstimatedMinutes { get; set; }
    public decimal FinalUnitPrice { get; set; }
}
