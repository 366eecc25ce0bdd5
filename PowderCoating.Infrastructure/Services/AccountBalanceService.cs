/*
 * Keeps each account's stored running balance in step with postings. DebitAsync and CreditAsync
 * shift CurrentBalance up or down depending on whether the account's subtype normally carries a
 * debit balance. RecalculateAllAsync resets each active account of a company to its ledger closing
 * balance. Debit and credit only stage updates through the unit of work; only the recalculation
 * calls CompleteAsync.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Core.Interfaces;

namespace PowderCoating.Infrastructure.Services;

public class AccountBalanceService : IAccountBalanceService
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILedgerService _ledgerService;
    private readonly ILogger<AccountBalanceService> _logger;

    public AccountBalanceService(IUnitOfWork unitOfWork, ILedgerService ledgerService, ILogger<AccountBalanceService> logger)
    {
        _unitOfWork = unitOfWork;
        _ledgerService = ledgerService;
        _logger = logger;
    }

    public async Task DebitAsync(int? accountId, decimal amount)
    {
        // A missing account id or a zero amount does nothing, and so does an id with no matching
        // account.
        if (!accountId.HasValue || amount == 0m) return;
        var account = await _unitOfWork.Accounts.GetByIdAsync(accountId.Value);
        if (account == null) return;

        // Example: debiting 100 to a checking account at 500 gives 600, while debiting 100 to a
        // subtype outside the debit-normal ranges at 500 gives 400.
        account.CurrentBalance += IsNormalDebitBalance(account.AccountSubType) ? amount : -amount;
        await _unitOfWork.Accounts.UpdateAsync(account);
    }

    public async Task CreditAsync(int? accountId, decimal amount)
    {
        if (!accountId.HasValue || amount == 0m) return;
        var account = await _unitOfWork.Accounts.GetByIdAsync(accountId.Value);
        if (account == null) return;

        // This is the mirror of DebitAsync, so a credit of 100 lowers a checking balance by 100.
        account.CurrentBalance += IsNormalDebitBalance(account.AccountSubType) ? -amount : amount;
        await _unitOfWork.Accounts.UpdateAsync(account);
    }

    public async Task RecalculateAllAsync(int companyId)
    {
        // Inactive accounts keep whatever balance they already hold.
        var accounts = await _unitOfWork.Accounts.FindAsync(a => a.CompanyId == companyId && a.IsActive);

        // Use a wide date range from 2000 to today so ledger finds all entries
        var from = new DateTime(2000, 1, 1);
        var to = DateTime.UtcNow;

        foreach (var account in accounts)
        {
            try
            {
                var ledger = await _ledgerService.GetAccountLedgerAsync(account.Id, from, to);
                if (ledger != null)
                {
                    // The ledger value replaces the stored balance outright, discarding any drift
                    // from earlier incremental updates.
                    account.CurrentBalance = ledger.ClosingBalance;
                    await _unitOfWork.Accounts.UpdateAsync(account);
                }
            }
            catch (Exception ex)
            {
                // A failing account is logged and skipped, so the remaining accounts are still
                // recalculated.
                _logger.LogError(ex, "Error recalculating balance for account {AccountId} ({AccountNumber})", account.Id, account.AccountNumber);
            }
        }

        // A single save at the end commits the updates made in the loop.
        await _unitOfWork.CompleteAsync();
    }

    /// <summary>
    /// Normal-debit-balance accounts: Asset (subtypes 1–7), COGS (40), Expense (50 and up).
    /// For these: debit increases balance, credit decreases.
    /// For all others: credit increases balance, debit decreases.
    /// </summary>
    private static bool IsNormalDebitBalance(AccountSubType subType) =>
        subType is >= AccountSubType.Checking and <= AccountSubType.OtherAsset
                or AccountSubType.CostOfGoodsSold
                or >= AccountSubType.Advertising;
}
