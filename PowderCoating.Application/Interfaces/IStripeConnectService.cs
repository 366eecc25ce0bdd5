/*
 * Declares how a company links and unlinks its own Stripe account through an OAuth redirect. It
 * also declares how payment intents are opened on that connected account for invoices and quote
 * deposits.
 */
namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Connects a company's own Stripe account and takes customer payments through it.
/// </summary>
public interface IStripeConnectService
{
    string GetOAuthUrl(int companyId, string redirectUri);
    /// <summary>
    /// Reports the outcome as a Success flag plus an optional Error text.
    /// </summary>
    Task<(bool Success, string? Error)> HandleOAuthCallbackAsync(string code, string state, int companyId);
    Task<(bool Success, string? Error)> DisconnectAsync(int companyId);

    /// <summary>
    /// On success the tuple carries the client secret and intent id; the invoice total and
    /// surcharge are passed as separate amounts.
    /// </summary>
    Task<(bool Success, string? ClientSecret, string? PaymentIntentId, string? Error)>
        CreatePaymentIntentAsync(
            string connectedAccountId,
            decimal invoiceTotal,
            decimal surchargeAmount,
            string currency,
            string customerEmail,
            string invoiceNumber,
            int invoiceId);

    Task<(bool Success, string? ClientSecret, string? PaymentIntentId, string? Error)>
        CreateDepositPaymentIntentAsync(
            string connectedAccountId,
            decimal depositAmount,
            decimal surchargeAmount,
            string currency,
            string customerEmail,
            string quoteNumber,
            int quoteId);
}
