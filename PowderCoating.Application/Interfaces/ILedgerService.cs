using PowderCoating.Application.DTOs.Accounting;

namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Builds the ledger of one account over a date range.
/// </summary>
public interface ILedgerService
{
    Task<AccountLedgerDto?> GetAccountLedgerAsync(int accountId, DateTime from, DateTime to);
}
