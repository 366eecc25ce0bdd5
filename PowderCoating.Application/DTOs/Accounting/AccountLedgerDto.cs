using PowderCoating.Core.Enums;

namespace PowderCoating.Application.DTOs.Accounting;

/// <summary>
/// One account's ledger over a period: opening balance, entries with running balance, closing balance.
/// </summary>
public class AccountLedgerDto
{
    public int Id { get; set; }
    public string AccountNumber { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public AccountType AccountType { get; set; }
    public AccountSubType AccountSubType { get; set; }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public decimal OpeningBalance { get; set; }
    public decimal PeriodDebits { get; set; }
    public decimal PeriodCredits { get; set; }
    public decimal ClosingBalance { get; set; }
    public List<LedgerEntryDto> Entries { get; set; } = new();
}

/// <summary>
/// One posting in an account ledger, with a link to the record it came from.
/// </summary>
public class LedgerEntryDto
{
    public DateTime Date { get; set; }
    public string? Reference { get; set; }
    public string Source { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public decimal RunningBalance { get; set; }
    public string LinkController { get; set; } = string.Empty;
    public int LinkId { get; set; }
}
