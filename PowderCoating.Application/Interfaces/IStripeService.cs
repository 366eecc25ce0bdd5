/*
 * Declares platform subscription billing: checkout sessions for plan changes and new sign-ups,
 * their fulfilment, subscription sync, customer portal sessions and webhook handling.
 */
namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Platform subscription billing through Stripe.
/// </summary>
public interface IStripeService
{
    Task<string> CreateCheckoutSessionAsync(
        int companyId, int newPlan, bool isAnnual, string successUrl, string cancelUrl);
    Task<string> CreateRegistrationCheckoutSessionAsync(
        int plan, bool isAnnual, string email, string companyName, string successUrl, string cancelUrl);
    Task FulfillRegistrationCheckoutAsync(string sessionId, int companyId, int plan);
    Task FulfillCheckoutAsync(string sessionId);
    Task SyncSubscriptionAsync(int companyId);
    Task<string> CreateCustomerPortalSessionAsync(string stripeCustomerId, string returnUrl);
    /// <summary>
    /// Takes the raw JSON body together with the signature value sent alongside it.
    /// </summary>
    Task HandleWebhookAsync(string json, string stripeSignature);
}
