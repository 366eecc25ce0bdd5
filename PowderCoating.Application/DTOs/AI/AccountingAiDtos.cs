namespace PowderCoating.Application.DTOs.AI;

/// <summary>
/// An account offered to the AI for matching.
/// </summary>
public class AccountSummary
{
    public int Id { get; set; }
    public string AccountNumber { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string AccountType { get; set; } = string.Empty;
    public string AccountSubType { get; set; } = string.Empty;
}

/// <summary>
/// Data read from a scanned receipt or vendor invoice.
/// </summary>
public class ReceiptScanResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string? VendorName { get; set; }
    public DateTime? Date { get; set; }
    public decimal? Total { get; set; }
    public string? InvoiceNumber { get; set; }
    public List<ScannedLineItem> LineItems { get; set; } = new();
}

/// <summary>
/// One line of a scanned receipt with the account the AI matched to it.
/// </summary>
public class ScannedLineItem
{
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public int? SuggestedAccountId { get; set; }
    public string? SuggestedAccountName { get; set; }
}

/// <summary>
/// An overdue customer account to draft a follow-up email for.
/// </summary>
public class ArFollowUpRequest
{
    public string CustomerName { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public decimal AmountOwed { get; set; }
    public int DaysOverdue { get; set; }
    public List<ArInvoiceSummary> Invoices { get; set; } = new();
}

/// <summary>
/// One overdue invoice listed in a follow-up email.
/// </summary>
public class ArInvoiceSummary
{
    public string InvoiceNumber { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public int DaysOverdue { get; set; }
}

/// <summary>
/// The drafted follow-up email.
/// </summary>
public class ArFollowUpResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string? Subject { get; set; }
    public string? Body { get; set; }
}

/// <summary>
/// A transaction to find the best expense account for.
/// </summary>
public class AccountSuggestionRequest
{
    public string? VendorName { get; set; }
    public string? Description { get; set; }
    public decimal Amount { get; set; }
    public List<AccountSummary> AvailableAccounts { get; set; } = new();
}

/// <summary>
/// The suggested account and up to three alternatives.
/// </summary>
public class AccountSuggestionResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public int? SuggestedAccountId { get; set; }
    public string? SuggestedAccountName { get; set; }
    public string? Reasoning { get; set; }
    public List<AccountSuggestion> Alternatives { get; set; } = new();
}

/// <summary>
/// An alternative account with the AI's confidence from 0.0 to 1.0.
/// </summary>
public class AccountSuggestion
{
    public int AccountId { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public decimal Confidence { get; set; }
    public string? Reasoning { get; set; }
}

/// <summary>
/// A period's figures for the plain-English financial summary.
/// </summary>
public class FinancialSummaryRequest
{
    public string CompanyName { get; set; } = string.Empty;
    public string Period { get; set; } = string.Empty;
    public decimal TotalRevenue { get; set; }
    public decimal TotalExpenses { get; set; }
    public decimal NetIncome { get; set; }
    public decimal PriorMonthRevenue { get; set; }
    public decimal PriorMonthExpenses { get; set; }
    public decimal TotalArOutstanding { get; set; }
    public decimal ArOverdue30Days { get; set; }
    public int OverdueInvoiceCount { get; set; }
    public List<ExpenseCategorySummary> ExpensesByCategory { get; set; } = new();
}

/// <summary>
/// Spending in one expense category.
/// </summary>
public class ExpenseCategorySummary
{
    public string Category { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}

/// <summary>
/// Summary bullets and an overall sentiment: positive, neutral or concerning.
/// </summary>
public class FinancialSummaryResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public List<string> Bullets { get; set; } = new();
    public string Sentiment { get; set; } = string.Empty;
}

/// <summary>
/// Open invoices, open bills and active jobs to forecast cash flow from.
/// </summary>
public class CashFlowForecastRequest
{
    public string CompanyName { get; set; } = string.Empty;
    public DateTime AsOfDate { get; set; }
    public List<CashFlowInvoice> OpenInvoices { get; set; } = new();
    public List<CashFlowBill> OpenBills { get; set; } = new();
    public List<CashFlowJob> ActiveJobs { get; set; } = new();
}

/// <summary>
/// An open customer invoice, with the customer's usual days to pay.
/// </summary>
public class CashFlowInvoice
{
    public string InvoiceNumber { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public decimal AmountDue { get; set; }
    public DateTime? DueDate { get; set; }
    public int? AverageDaysToPay { get; set; }
}

/// <summary>
/// An outstanding vendor bill.
/// </summary>
public class CashFlowBill
{
    public string BillNumber { get; set; } = string.Empty;
    public string VendorName { get; set; } = string.Empty;
    public decimal AmountDue { get; set; }
    public DateTime? DueDate { get; set; }
}

/// <summary>
/// An active job expected to be invoiced.
/// </summary>
public class CashFlowJob
{
    public string JobNumber { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public decimal EstimatedValue { get; set; }
    public string Status { get; set; } = string.Empty;
    public DateTime? DueDate { get; set; }
}

/// <summary>
/// The 30/60/90-day forecast; Outlook is strong, moderate, tight or concerning.
/// </summary>
public class CashFlowForecastResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public CashFlowPeriod Next30Days { get; set; } = new();
    public CashFlowPeriod Next60Days { get; set; } = new();
    public CashFlowPeriod Next90Days { get; set; } = new();
    public List<string> Insights { get; set; } = new();
    public string Outlook { get; set; } = string.Empty;
}

/// <summary>
/// Expected money in and out over one forecast period.
/// </summary>
public class CashFlowPeriod
{
    public decimal ExpectedInflows { get; set; }
    public decimal ExpectedOutflows { get; set; }
    public decimal NetCashFlow { get; set; }
    public List<string> KeyItems { get; set; } = new();
}

/// <summary>
/// Recent bills with vendor and account history to check for anomalies.
/// </summary>
public class AnomalyDetectionRequest
{
    public string CompanyName { get; set; } = string.Empty;
    public List<AnomalyBill> RecentBills { get; set; } = new();
    public List<AnomalyVendorHistory> VendorHistory { get; set; } = new();
    public List<AnomalyAccountTrend> AccountTrends { get; set; } = new();
}

/// <summary>
/// A recent vendor bill.
/// </summary>
public class AnomalyBill
{
    public string BillNumber { get; set; } = string.Empty;
    public string? VendorInvoiceNumber { get; set; }
    public string VendorName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTime BillDate { get; set; }
}

/// <summary>
/// A vendor's usual bill amount.
/// </summary>
public class AnomalyVendorHistory
{
    public string VendorName { get; set; } = string.Empty;
    public decimal AverageBillAmount { get; set; }
    public int BillCount { get; set; }
}

/// <summary>
/// An expense account's spend this month against its monthly average.
/// </summary>
public class AnomalyAccountTrend
{
    public string AccountName { get; set; } = string.Empty;
    public decimal ThisMonthSpend { get; set; }
    public decimal AverageMonthlySpend { get; set; }
}

/// <summary>
/// The anomalies found, with counts by severity.
/// </summary>
public class AnomalyDetectionResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public List<AnomalyFlag> Flags { get; set; } = new();
    public int CriticalCount { get; set; }
    public int WarningCount { get; set; }
    public int InfoCount { get; set; }
}

/// <summary>
/// One anomaly; Severity is critical, warning or info.
/// </summary>
public class AnomalyFlag
{
    public string? Type { get; set; }
    public string Severity { get; set; } = string.Empty;
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? RecommendedAction { get; set; }
    public string? BillNumber { get; set; }
}
