using PowderCoating.Application.DTOs.AI;

namespace PowderCoating.Application.Interfaces;

/// <summary>
/// AI helpers for the accounting screens: receipts, follow-up emails, account suggestions,
/// summaries, cash-flow forecasts and anomaly checks.
/// </summary>
public interface IAccountingAiService
{
    Task<ReceiptScanResult> ScanReceiptAsync(byte[] imageData, string mimeType, List<AccountSummary> availableAccounts);
    Task<ArFollowUpResult> DraftFollowUpEmailAsync(ArFollowUpRequest request);
    Task<AccountSuggestionResult> SuggestAccountAsync(AccountSuggestionRequest request);
    Task<FinancialSummaryResult> GenerateFinancialSummaryAsync(FinancialSummaryRequest request);
    Task<CashFlowForecastResult> GenerateCashFlowForecastAsync(CashFlowForecastRequest request);
    Task<AnomalyDetectionResult> DetectAnomaliesAsync(AnomalyDetectionRequest request);
}
