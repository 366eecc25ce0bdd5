/*
 * Connects a company to its own Stripe account through Connect OAuth and creates payments on that
 * connected account. GetOAuthUrl stores a random state in the user's session.
 * HandleOAuthCallbackAsync must run later in that same session, because it reads and clears the
 * state before exchanging the code and saving the account id on the company. DisconnectAsync
 * revokes the link and resets the company. The two PaymentIntent methods charge an amount plus a
 * surcharge on the connected account. Stripe failures come back as a false flag with Stripe's
 * message, while other exceptions propagate.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Enums;
using PowderCoating.Core.Interfaces;
using Stripe;

namespace PowderCoating.Infrastructure.Services;

public class StripeConnectService : IStripeConnectService
{
    private readonly IConfiguration _configuration;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<StripeConnectService> _logger;
    private readonly IHttpContextAccessor _httpContextAccessor;

    // The session key that holds the OAuth state issued to this user, with its company.
    private const string OAuthStateSessionKey = "StripeConnectOAuthState";

    /// <summary>
    /// Neither key is checked for presence here; whatever configuration returns, including null, is
    /// passed on unchanged.
    /// </summary>
    private string SecretKey => _configuration["Stripe:Connect:SecretKey"]!;
    private string ConnectClientId => _configuration["Stripe:Connect:ConnectClientId"]!;

    // Stripe:ApiBase / Stripe:ConnectBase point the client elsewhere; empty means Stripe's own hosts.
    private StripeClient CreateClient() => new StripeClient(SecretKey,
        apiBase: NullIfEmpty(_configuration["Stripe:ApiBase"]),
        connectBase: NullIfEmpty(_configuration["Stripe:ConnectBase"]));

    private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;

    public StripeConnectService(
        IConfiguration configuration,
        IUnitOfWork unitOfWork,
        ILogger<StripeConnectService> logger,
        IHttpContextAccessor httpContextAccessor)
    {
        _configuration = configuration;
        _unitOfWork = unitOfWork;
        _logger = logger;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// The redirectUri is escaped because it travels as a query value. The state is 32 random bytes
    /// written as 64 hex characters, so it needs no escaping. Calling this again overwrites the
    /// earlier state, so only the latest URL's callback will validate.
    /// </summary>
    public string GetOAuthUrl(int companyId, string redirectUri)
    {
        // A random state, kept in the user's session with the company it was issued for, so the
        // callback can tell its own redirect from a forged one.
        var state = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        // Without an HttpContext nothing is stored, and any later callback fails the state check.
        // For company 42 the stored value is "42:" followed by the hex state.
        _httpContextAccessor.HttpContext?.Session.SetString(OAuthStateSessionKey, $"{companyId}:{state}");
        return $"https://connect.stripe.com/oauth/authorize" +
               $"?response_type=code" +
               $"&client_id={ConnectClientId}&scope=read_write" +
               $"&redirect_uri={Uri.EscapeDataString(redirectUri)}&state={state}";
    }

    public async Task<(bool Success, string? Error)> HandleOAuthCallbackAsync(string code, string state, int companyId)
    {
        // Only the state issued to this session for this company is taken, and only once.
        var session = _httpContextAccessor.HttpContext?.Session;
        var issued = session?.GetString(OAuthStateSessionKey);
        session?.Remove(OAuthStateSessionKey);
        // The state is removed before the comparison, so a replayed or failed attempt cannot reuse
        // it. A mismatch in either the company id or the state rejects the callback before any
        // Stripe call.
        if (issued == null || issued != $"{companyId}:{state}")
            return (false, "Invalid OAuth state.");

        try
        {
            // The code is exchanged with Stripe before the company is loaded, so a missing company
            // is reported only after the exchange has already succeeded.
            var service = new OAuthTokenService(CreateClient());
            var response = await service.CreateAsync(new OAuthTokenCreateOptions
            {
                GrantType = "authorization_code",
                Code = code
            });

            var company = await _unitOfWork.Companies.GetByIdAsync(companyId);
            if (company == null)
                return (false, "Company not found.");

            // StripeUserId from the token response is stored as the company's connected account
            // id, alongside the Active status.
            company.StripeAccountId = response.StripeUserId;
            company.StripeConnectStatus = StripeConnectStatus.Active;
            company.UpdatedAt = DateTime.UtcNow;
            await _unitOfWork.Companies.UpdateAsync(company);
            await _unitOfWork.CompleteAsync();

            _logger.LogInformation(
                "Company {CompanyId} connected Stripe account {AccountId}",
                companyId, response.StripeUserId);

            return (true, null);
        }
        catch (StripeException ex)
        {
            _logger.LogError(ex, "Stripe OAuth error for company {CompanyId}", companyId);
            // Stripe's own error message is preferred when present; otherwise the exception text
            // is returned.
            return (false, ex.StripeError?.Message ?? ex.Message);
        }
    }

    public async Task<(bool Success, string? Error)> DisconnectAsync(int companyId)
    {
        try
        {
            var company = await _unitOfWork.Companies.GetByIdAsync(companyId);
            if (company == null)
                return (false, "Company not found.");

            // Deauthorization with Stripe runs only when an account id is stored. With none, the
            // company is still reset to NotConnected and saved. If Stripe rejects the call, the
            // exception skips the reset and the company record stays unchanged.
            if (!string.IsNullOrEmpty(company.StripeAccountId))
            {
                var service = new OAuthTokenService(CreateClient());
                await service.DeauthorizeAsync(new OAuthDeauthorizeOptions
                {
                    ClientId = ConnectClientId,
                    StripeUserId = company.StripeAccountId
                });
            }

            company.StripeAccountId = null;
            company.StripeConnectStatus = StripeConnectStatus.NotConnected;
            company.UpdatedAt = DateTime.UtcNow;
            await _unitOfWork.Companies.UpdateAsync(company);
            await _unitOfWork.CompleteAsync();

            _logger.LogInformation("Company {CompanyId} disconnected Stripe account", companyId);
            return (true, null);
        }
        catch (StripeException ex)
        {
            _logger.LogError(ex, "Stripe disconnect error for company {CompanyId}", companyId);
            return (false, ex.StripeError?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Charges invoiceTotal plus surchargeAmount. The surcharge is also recorded in metadata with
    /// two decimals, so 3.5 becomes "3.50". Automatic payment methods let Stripe choose which
    /// methods to offer.
    /// </summary>
    public async Task<(bool Success, string? ClientSecret, string? PaymentIntentId, string? Error)>
        CreatePaymentIntentAsync(
            string connectedAccountId,
            decimal invoiceTotal,
            decimal surchargeAmount,
            string currency,
            string customerEmail,
            string invoiceNumber,
            int invoiceId)
    {
        try
        {
            // The sum is converted to the smallest currency unit with halves rounded away from
            // zero. For example, 100.00 + 3.005 = 103.005, which becomes 10300.5 and then 10301.
            var chargeAmountInCents = (long)Math.Round((invoiceTotal + surchargeAmount) * 100m, MidpointRounding.AwayFromZero);

            var options = new PaymentIntentCreateOptions
            {
                Amount = chargeAmountInCents,
                Currency = currency.ToLower(),
                ReceiptEmail = customerEmail,
                Description = $"Invoice {invoiceNumber}",
                Metadata = new Dictionary<string, string>
                {
                    { "invoice_id", invoiceId.ToString() },
                    { "invoice_number", invoiceNumber },
                    { "surcharge_amount", surchargeAmount.ToString("F2") }
                },
                AutomaticPaymentMethods = new PaymentIntentAutomaticPaymentMethodsOptions
                {
                    Enabled = true
                }
            };

            var service = new PaymentIntentService(CreateClient());
            // Setting StripeAccount makes the request on behalf of the connected account, so the
            // intent is created there rather than on the platform account. The returned client
            // secret is what a payment page needs to confirm it.
            var requestOptions = new RequestOptions { StripeAccount = connectedAccountId };
            var paymentIntent = await service.CreateAsync(options, requestOptions);

            return (true, paymentIntent.ClientSecret, paymentIntent.Id, null);
        }
        catch (StripeException ex)
        {
            _logger.LogError(ex, "Failed to create PaymentIntent for invoice {InvoiceId}", invoiceId);
            return (false, null, null, ex.StripeError?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Mirrors CreatePaymentIntentAsync for a quote deposit. Its metadata adds type "deposit" and
    /// uses quote fields in place of invoice ones, so the intent records which quote it paid
    /// toward.
    /// </summary>
    public async Task<(bool Success, string? ClientSecret, string? PaymentIntentId, string? Error)>
        CreateDepositPaymentIntentAsync(
            string connectedAccountId,
            decimal depositAmount,
            decimal surchargeAmount,
            string currency,
            string customerEmail,
            string quoteNumber,
            int quoteId)
    {
        try
        {
            // Uses the same rounding as the invoice charge: deposit plus surcharge, in cents, with
            // halves rounded away from zero.
            var chargeAmountInCents = (long)Math.Round((depositAmount + surchargeAmount) * 100m, MidpointRounding.AwayFromZero);

            var options = new PaymentIntentCreateOptions
            {
                Amount = chargeAmountInCents,
                Currency = currency.ToLower(),
                ReceiptEmail = customerEmail,
                Description = $"Deposit for quote {quoteNumber}",
                Metadata = new Dictionary<string, string>
                {
                    { "type", "deposit" },
                    { "quote_id", quoteId.ToString() },
                    { "quote_number", quoteNumber },
                    { "surcharge_amount", surchargeAmount.ToString("F2") }
                },
                AutomaticPaymentMethods = new PaymentIntentAutomaticPaymentMethodsOptions
                {
                    Enabled = true
                }
            };

            var service = new PaymentIntentService(CreateClient());
            var requestOptions = new RequestOptions { StripeAccount = connectedAccountId };
            var paymentIntent = await service.CreateAsync(options, requestOptions);

            return (true, paymentIntent.ClientSecret, paymentIntent.Id, null);
        }
        catch (StripeException ex)
        {
            _logger.LogError(ex, "Failed to create deposit PaymentIntent for quote {QuoteId}", quoteId);
            return (false, null, null, ex.StripeError?.Message ?? ex.Message);
        }
    }
}
