namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Keeps the stored current balance of ledger accounts in step with postings.
/// </summary>
public interface IAccountBalanceService
{
    Task DebitAsync(int? accountId, decimal amount);
    Task CreditAsync(int? accountId, decimal amount);
    Task RecalculateAllAsync(int companyId);
}
