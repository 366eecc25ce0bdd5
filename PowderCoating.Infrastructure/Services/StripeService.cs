/*
 * Links each company's subscription to Stripe. It builds Checkout sessions for existing companies
 * and for new registrations, then copies the plan, status, customer and subscription ids and
 * period end from Stripe back onto the Company record. A paid session is fulfilled by its id,
 * either through a direct Fulfill call or through the checkout.session.completed webhook, which
 * routes into FulfillCheckoutAsync. Other signature-checked webhook events and the on-demand
 * SyncSubscriptionAsync find the company by subscription or customer id and adjust its status.
 * Every change is written with UpdateAsync followed by CompleteAsync on the shared unit of work.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Interfaces;
using PowderCoating.Core.Enums;
using Stripe;
using Stripe.Checkout;

namespace PowderCoating.Infrastructure.Services
{
    /// <summary>
    /// The Stripe service objects are created with new and no explicit client, so every call here
    /// uses the global API key set in the constructor.
    /// </summary>
    public class StripeService : IStripeService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IConfiguration _configuration;
        private readonly IInAppNotificationService _inApp;
        private readonly ILogger<StripeService> _logger;
        /// <summary>
        /// Read once from configuration and used only by HandleWebhookAsync to verify event
        /// signatures.
        /// </summary>
        private readonly string _webhookSecret;

        public StripeService(IUnitOfWork unitOfWork, IConfiguration configuration, IInAppNotificationService inApp, ILogger<StripeService> logger)
        {
            _unitOfWork = unitOfWork;
            _configuration = configuration;
            _inApp = inApp;
            _logger = logger;
            // StripeConfiguration.ApiKey is static and process-wide, so each construction of this
            // service sets the key for every Stripe call in the process.
            StripeConfiguration.ApiKey = configuration["Stripe:SecretKey"] ?? string.Empty;
            _webhookSecret = configuration["Stripe:WebhookSecret"] ?? string.Empty;
        }

        /// <summary>
        /// Returns the hosted Checkout URL. The companyId and plan put in the session metadata are
        /// what FulfillCheckoutAsync later reads back to know which company to update.
        /// </summary>
        public async Task<string> CreateCheckoutSessionAsync(
            int companyId, int newPlan, bool isAnnual, string successUrl, string cancelUrl)
        {
            var company = await _unitOfWork.Companies.GetByIdAsync(companyId)
                ?? throw new InvalidOperationException($"Company {companyId} not found");

            // Persist the billing cadence the user selected
            company.IsAnnualBilling = isAnnual;
            // The chosen cadence is committed here, before the price is resolved, so it stays
            // saved even if one of the checks below throws.
            await _unitOfWork.Companies.UpdateAsync(company);
            await _unitOfWork.CompleteAsync();

            // Only active configs are considered. With no match, the display name falls back to
            // the number, e.g. plan 2 becomes "2" and the monthly fallback key becomes
            // Stripe:Prices:2.
            var planConfig = await _unitOfWork.SubscriptionPlanConfigs.FirstOrDefaultAsync(
                c => c.Plan == newPlan && c.IsActive);

            // planName feeds both the monthly configuration fallback key and the error messages
            // below.
            var planName = planConfig?.DisplayName ?? newPlan.ToString();

            // Config price IDs take priority; plan-name key is the legacy fallback
            string? priceId = isAnnual
                ? (!string.IsNullOrWhiteSpace(planConfig?.StripePriceIdAnnual)
                    ? planConfig.StripePriceIdAnnual
                    : null)
                : (!string.IsNullOrWhiteSpace(planConfig?.StripePriceIdMonthly)
                    ? planConfig.StripePriceIdMonthly
                    : _configuration["Stripe:Prices:" + planName]);

            // Annual billing has no configuration fallback, so an annual request whose config has
            // a blank StripePriceIdAnnual arrives here as null and throws.
            if (string.IsNullOrWhiteSpace(priceId))
                throw new InvalidOperationException(
                    $"No Stripe price ID configured for the {planName} plan. " +
                    $"Go to Platform Management → Subscription Plans → Edit and enter the price ID.");

            // Any value not beginning with "price_" is rejected before Stripe is called, which
            // catches product ids pasted into the price field.
            if (!priceId.StartsWith("price_"))
                throw new InvalidOperationException(
                    $"The value '{priceId}' saved for the {planName} plan is a Stripe product ID, not a price ID. " +
                    $"In your Stripe dashboard, open the product, find the specific price under the Pricing section, " +
                    $"and copy the ID that starts with 'price_'. Then update it in Platform Management → Subscription Plans → Edit.");

            // Get or create Stripe customer
            var stripeCustomerId = company.StripeCustomerId;
            // A Stripe customer is created at most once per company. Its id is committed before
            // the session is built, so a later failure or retry reuses the same customer instead
            // of creating another.
            if (string.IsNullOrEmpty(stripeCustomerId))
            {
                var customerService = new CustomerService();
                var customer = await customerService.CreateAsync(new CustomerCreateOptions
                {
                    Email = company.PrimaryContactEmail,
                    Name = company.CompanyName,
                    Metadata = new Dictionary<string, string> { ["companyId"] = companyId.ToString() },
                });
                // The companyId metadata on the customer ties the Stripe record back to the local
                // company.
                stripeCustomerId = customer.Id;
                company.StripeCustomerId = stripeCustomerId;
                await _unitOfWork.Companies.UpdateAsync(company);
                await _unitOfWork.CompleteAsync();
            }

            var sessionService = new SessionService();
            // Setting Customer attaches the new subscription to the company's existing Stripe
            // customer. SuccessUrl gets session_id={CHECKOUT_SESSION_ID} appended, using '&' when
            // a query string exists, e.g. "/billing/done?x=1" becomes
            // "/billing/done?x=1&session_id={CHECKOUT_SESSION_ID}", and Stripe fills in the real
            // id on redirect.
            var session = await sessionService.CreateAsync(new SessionCreateOptions
            {
                Customer = stripeCustomerId,
                Mode = "subscription",
                AllowedPaymentMethodTypes = ["card"],
                LineItems =
                [
                    new SessionLineItemOptions { Price = priceId, Quantity = 1 },
                ],
                SuccessUrl = (successUrl.Contains('?') ? successUrl + "&" : successUrl + "?") + "session_id={CHECKOUT_SESSION_ID}",
                CancelUrl = cancelUrl,
                Metadata = new Dictionary<string, string>
                {
                    ["companyId"] = companyId.ToString(),
                    ["plan"] = newPlan.ToString(),
                },
            });

            // The caller redirects the user to this Stripe-hosted page.
            return session.Url;
        }

        /// <summary>
        /// Creates a Stripe Checkout session for a NEW tenant registration — no companyId exists
        /// yet, so we don't reference a Stripe customer. Stripe will create one on success, and
        /// we identify the resulting subscription by the email/metadata on the session.
        /// </summary>
        public async Task<string> CreateRegistrationCheckoutSessionAsync(
            int plan, bool isAnnual, string email, string companyName, string successUrl, string cancelUrl)
        {
            // The price is resolved by the same rules as CreateCheckoutSessionAsync: config first,
            // and the plan-name configuration key only for monthly billing.
            var planConfig = await _unitOfWork.SubscriptionPlanConfigs.FirstOrDefaultAsync(
                c => c.Plan == plan && c.IsActive);

            var planName = planConfig?.DisplayName ?? plan.ToString();

            string? priceId = isAnnual
                ? (!string.IsNullOrWhiteSpace(planConfig?.StripePriceIdAnnual) ? planConfig.StripePriceIdAnnual : null)
                : (!string.IsNullOrWhiteSpace(planConfig?.StripePriceIdMonthly) ? planConfig.StripePriceIdMonthly : _configuration["Stripe:Prices:" + planName]);

            if (string.IsNullOrWhiteSpace(priceId))
                throw new InvalidOperationException(
                    $"No Stripe price ID configured for the {planName} plan. " +
                    $"Go to Platform Management → Subscription Plans → Edit and enter the price ID.");

            // The same prefix rule as for existing companies applies, with a shorter message.
            if (!priceId.StartsWith("price_"))
                throw new InvalidOperationException(
                    $"The value '{priceId}' for the {planName} plan is not a valid Stripe price ID (must start with 'price_').");

            var sessionService = new SessionService();
            // CustomerEmail is used instead of Customer, so Stripe creates the customer. The
            // metadata carries registration=true and the plan but no companyId, which is exactly
            // what FulfillRegistrationCheckoutAsync checks for.
            var session = await sessionService.CreateAsync(new SessionCreateOptions
            {
                CustomerEmail = email,
                Mode = "subscription",
                AllowedPaymentMethodTypes = ["card"],
                LineItems =
                [
                    new SessionLineItemOptions { Price = priceId, Quantity = 1 },
                ],
                SuccessUrl = (successUrl.Contains('?') ? successUrl + "&" : successUrl + "?") + "session_id={CHECKOUT_SESSION_ID}",
                CancelUrl = cancelUrl,
                Metadata = new Dictionary<string, string>
                {
                    ["registration"] = "true",
                    ["plan"] = plan.ToString(),
                },
            });

            return session.Url;
        }

        /// <summary>
        /// The session is fetched again from Stripe by id rather than taken from the caller, with
        /// the subscription expanded so its period end can be read.
        /// </summary>
        public async Task FulfillRegistrationCheckoutAsync(string sessionId, int companyId, int plan)
        {
            var session = await new SessionService().GetAsync(sessionId, new SessionGetOptions
            {
                Expand = ["subscription"]
            });

            // Proceeds only when the session is complete and its payment status is not "unpaid",
            // so both "paid" and "no_payment_required" pass.
            if (session.Status != "complete" || session.PaymentStatus == "unpaid")
            {
                _logger.LogWarning("FulfillRegistrationCheckoutAsync: session {SessionId} not paid/complete", sessionId);
                return;
            }

            // Both metadata keys must match. For example, a session created for plan 3 but
            // fulfilled with plan 2 is rejected, which stops a session from being applied to a
            // different plan.
            if (!session.Metadata.TryGetValue("registration", out var registrationFlag) || registrationFlag != "true" ||
                !session.Metadata.TryGetValue("plan", out var sessionPlanStr) || sessionPlanStr != plan.ToString())
            {
                _logger.LogWarning("FulfillRegistrationCheckoutAsync: session {SessionId} does not match a registration checkout for plan {Plan}",
                    sessionId, plan);
                return;
            }

            var company = await _unitOfWork.Companies.GetByIdAsync(companyId);
            // An unknown company id ends the call silently, with no log entry.
            if (company is null) return;

            var sessionSubscriptionId = session.SubscriptionId;
            // Refuses to attach a subscription that another company already holds. The c.Id !=
            // companyId term lets a repeat fulfilment for the same company pass.
            if (!string.IsNullOrEmpty(sessionSubscriptionId))
            {
                var existingOwner = await _unitOfWork.Companies.FirstOrDefaultAsync(
                    c => c.StripeSubscriptionId == sessionSubscriptionId && c.Id != companyId);
                if (existingOwner is not null)
                {
                    _logger.LogWarning("FulfillRegistrationCheckoutAsync: session {SessionId} is already linked to another company", sessionId);
                    return;
                }
            }

            var sub = session.Subscription;
            // The period end comes from the first subscription item. If the subscription was not
            // expanded or has no items, it defaults to one month from now.
            var periodEnd = sub?.Items?.Data?.FirstOrDefault()?.CurrentPeriodEnd ?? DateTime.UtcNow.AddMonths(1);

            // All billing fields are overwritten, and SubscriptionStartDate resets to now on every
            // call, including repeats for the same session.
            company.SubscriptionPlan = plan;
            company.SubscriptionStatus = SubscriptionStatus.Active;
            company.StripeCustomerId = session.CustomerId;
            company.StripeSubscriptionId = session.SubscriptionId;
            company.SubscriptionStartDate = DateTime.UtcNow;
            company.SubscriptionEndDate = periodEnd;

            await _unitOfWork.Companies.UpdateAsync(company);
            await _unitOfWork.CompleteAsync();

            _logger.LogInformation("Registration checkout fulfilled for company {CompanyId}: plan={Plan}, ends={EndDate}",
                companyId, plan, periodEnd);
        }

        /// <summary>
        /// Called by the checkout.session.completed webhook handler, and it can also be called
        /// directly with a session id. The session is always re-fetched from Stripe with its
        /// subscription expanded.
        /// </summary>
        public async Task FulfillCheckoutAsync(string sessionId)
        {
            var session = await new SessionService().GetAsync(sessionId, new SessionGetOptions
            {
                Expand = ["subscription"]
            });

            // This uses the same completion and payment rule as the registration path.
            if (session.Status != "complete" || session.PaymentStatus == "unpaid")
            {
                _logger.LogWarning("FulfillCheckoutAsync called for unpaid/incomplete session {SessionId}", sessionId);
                return;
            }

            // Only sessions from CreateCheckoutSessionAsync carry companyId. A registration
            // session that arrives through the webhook is logged here and left to
            // FulfillRegistrationCheckoutAsync.
            if (!session.Metadata.TryGetValue("companyId", out var companyIdStr) ||
                !int.TryParse(companyIdStr, out var companyId))
            {
                _logger.LogWarning("FulfillCheckoutAsync: missing companyId metadata on session {SessionId}", sessionId);
                return;
            }

            var company = await _unitOfWork.Companies.GetByIdAsync(companyId);
            if (company is null) return;

            // Derive plan from metadata, falling back to current plan
            var plan = company.SubscriptionPlan;
            // A missing or non-numeric plan in the metadata keeps the company's current plan.
            if (session.Metadata.TryGetValue("plan", out var planStr) && int.TryParse(planStr, out var parsedPlan))
                plan = parsedPlan;

            // Get subscription period end from expanded subscription
            var sub = session.Subscription;
            var periodEnd = sub?.Items?.Data?.FirstOrDefault()?.CurrentPeriodEnd
                ?? DateTime.UtcNow.AddMonths(1);

            // As with registration, the ids, status, dates and plan are all replaced and the start
            // date is set to now.
            company.SubscriptionPlan = plan;
            company.SubscriptionStatus = SubscriptionStatus.Active;
            company.StripeCustomerId = session.CustomerId;
            company.StripeSubscriptionId = session.SubscriptionId;
            company.SubscriptionStartDate = DateTime.UtcNow;
            company.SubscriptionEndDate = periodEnd;

            await _unitOfWork.Companies.UpdateAsync(company);
            await _unitOfWork.CompleteAsync();

            _logger.LogInformation(
                "Company {CompanyId} subscription fulfilled: plan={Plan}, ends={EndDate}",
                companyId, plan, periodEnd);
        }

        /// <summary>
        /// Pulls the live subscription state from Stripe on demand. It throws if the company is
        /// missing or has never completed a checkout.
        /// </summary>
        public async Task SyncSubscriptionAsync(int companyId)
        {
            var company = await _unitOfWork.Companies.GetByIdAsync(companyId)
                ?? throw new InvalidOperationException($"Company {companyId} not found");

            if (string.IsNullOrEmpty(company.StripeSubscriptionId))
                throw new InvalidOperationException("No Stripe subscription ID on record. Complete a checkout first.");

            var subService = new Stripe.SubscriptionService();
            // items.data.price is expanded so that the price id is available for plan matching
            // below.
            var subscription = await subService.GetAsync(company.StripeSubscriptionId, new SubscriptionGetOptions
            {
                Expand = ["items.data.price"]
            });

            // Any status not listed, such as trialing or incomplete, maps to Active. Both past_due
            // and unpaid map to GracePeriod.
            company.SubscriptionStatus = subscription.Status switch
            {
                "active"   => SubscriptionStatus.Active,
                "past_due" => SubscriptionStatus.GracePeriod,
                "canceled" => SubscriptionStatus.Canceled,
                "unpaid"   => SubscriptionStatus.GracePeriod,
                _          => SubscriptionStatus.Active,
            };

            // This uses the same first-item period end and one-month fallback as fulfilment.
            company.SubscriptionEndDate = subscription.Items?.Data?.FirstOrDefault()?.CurrentPeriodEnd
                                          ?? DateTime.UtcNow.AddMonths(1);

            // Resolve plan from the active Stripe price
            var stripePriceId = subscription.Items?.Data?.FirstOrDefault()?.Price?.Id;
            if (!string.IsNullOrEmpty(stripePriceId))
            {
                // All active configs are loaded and the first whose monthly or annual price id
                // equals the live price wins. With no match, the plan is left unchanged and only a
                // warning is logged.
                var allPlans = await _unitOfWork.SubscriptionPlanConfigs.FindAsync(c => c.IsActive);
                var matchedPlan = allPlans.FirstOrDefault(c =>
                    c.StripePriceIdMonthly == stripePriceId || c.StripePriceIdAnnual == stripePriceId);
                if (matchedPlan != null)
                    company.SubscriptionPlan = matchedPlan.Plan;
                else
                    _logger.LogWarning(
                        "SyncSubscriptionAsync: price {PriceId} did not match any plan config for company {CompanyId}",
                        stripePriceId, companyId);
            }

            // Status and end date are saved even when the plan could not be matched.
            await _unitOfWork.Companies.UpdateAsync(company);
            await _unitOfWork.CompleteAsync();

            _logger.LogInformation(
                "Company {CompanyId} synced from Stripe: plan={Plan}, status={Status}, ends={EndDate}",
                companyId, company.SubscriptionPlan, company.SubscriptionStatus, company.SubscriptionEndDate);
        }

        /// <summary>
        /// No company lookup happens here. The caller supplies the Stripe customer id and gets back
        /// a Billing Portal URL.
        /// </summary>
        public async Task<string> CreateCustomerPortalSessionAsync(string stripeCustomerId, string returnUrl)
        {
            var sessionService = new Stripe.BillingPortal.SessionService();
            var session = await sessionService.CreateAsync(new Stripe.BillingPortal.SessionCreateOptions
            {
                Customer = stripeCustomerId,
                ReturnUrl = returnUrl,
            });

            return session.Url;
        }

        public async Task HandleWebhookAsync(string json, string stripeSignature)
        {
            Event stripeEvent;
            try
            {
                // Verifies the signature header against the raw body and the webhook secret.
                // throwOnApiVersionMismatch makes an event from a different API version fail as
                // well.
                stripeEvent = EventUtility.ConstructEvent(json, stripeSignature, _webhookSecret, throwOnApiVersionMismatch: true);
            }
            catch (StripeException ex)
            {
                _logger.LogError(ex, "Stripe webhook signature verification failed");
                // The exception is rethrown after logging, so the caller sees the failure instead
                // of a silently ignored event.
                throw;
            }

            _logger.LogInformation("Processing Stripe webhook event: {EventType}", stripeEvent.Type);

            // Four event types are handled. Any other type is only logged and still returns
            // normally.
            switch (stripeEvent.Type)
            {
                case "checkout.session.completed":
                    await HandleCheckoutSessionCompletedAsync(stripeEvent);
                    break;
                case "customer.subscription.updated":
                    await HandleSubscriptionUpdatedAsync(stripeEvent);
                    break;
                case "customer.subscription.deleted":
                    await HandleSubscriptionDeletedAsync(stripeEvent);
                    break;
                case "invoice.payment_failed":
                    await HandleInvoicePaymentFailedAsync(stripeEvent);
                    break;
                default:
                    _logger.LogInformation("Unhandled Stripe event type: {EventType}", stripeEvent.Type);
                    break;
            }
        }

        private async Task HandleCheckoutSessionCompletedAsync(Event stripeEvent)
        {
            // Only the session id is passed on, so fulfilment works from a fresh copy fetched from
            // Stripe rather than from the event body.
            if (stripeEvent.Data.Object is not Stripe.Checkout.Session session) return;
            await FulfillCheckoutAsync(session.Id);
        }

        private async Task HandleSubscriptionUpdatedAsync(Event stripeEvent)
        {
            if (stripeEvent.Data.Object is not Subscription subscription) return;

            // Searches by subscription id first, then by customer id. The fallback reaches a
            // company that got its customer id in CreateCheckoutSessionAsync but has not yet
            // stored a subscription id.
            var company = await _unitOfWork.Companies.FirstOrDefaultAsync(
                c => c.StripeSubscriptionId == subscription.Id)
                ?? await _unitOfWork.Companies.FirstOrDefaultAsync(
                    c => c.StripeCustomerId == subscription.CustomerId);

            if (company is null) return;

            // Capture the Stripe subscription ID if not already stored
            company.StripeSubscriptionId = subscription.Id;
            // The period end uses the same first-item rule with a one-month fallback.
            company.SubscriptionEndDate = subscription.Items?.Data?.FirstOrDefault()?.CurrentPeriodEnd
                                          ?? DateTime.UtcNow.AddMonths(1);

            // Distinguish a by-design scheduled cancellation (CancelAtPeriodEnd) from a
            // genuine grace period (unpaid) so the notification banners fire correctly.
            // Stripe keeps status="active" during the grace window, so without this check
            // we'd never show the cancellation warning banner.
            if (subscription.CancelAtPeriodEnd)
            {
                company.SubscriptionStatus = SubscriptionStatus.Canceled;
            }
            else
            {
                // This is the same status mapping as SyncSubscriptionAsync, used only when no
                // cancellation is scheduled.
                company.SubscriptionStatus = subscription.Status switch
                {
                    "active"   => SubscriptionStatus.Active,
                    "past_due" => SubscriptionStatus.GracePeriod,
                    "canceled" => SubscriptionStatus.Canceled,
                    "unpaid"   => SubscriptionStatus.GracePeriod,
                    _          => SubscriptionStatus.Active,
                };
            }

            // The subscription id, end date and status are committed together in one
            // CompleteAsync.
            await _unitOfWork.Companies.UpdateAsync(company);
            await _unitOfWork.CompleteAsync();

            _logger.LogInformation(
                "Company {CompanyId} subscription updated: Stripe status={StripeStatus}, CancelAtPeriodEnd={CancelAtPeriodEnd}, LocalStatus={LocalStatus}",
                company.Id, subscription.Status, subscription.CancelAtPeriodEnd, company.SubscriptionStatus);
        }

        /// <summary>
        /// The company is matched by subscription id only, with no customer-id fallback. A deleted
        /// subscription both cancels the company's plan and deactivates the company itself.
        /// </summary>
        private async Task HandleSubscriptionDeletedAsync(Event stripeEvent)
        {
            if (stripeEvent.Data.Object is not Subscription subscription) return;

            var company = await _unitOfWork.Companies.FirstOrDefaultAsync(
                c => c.StripeSubscriptionId == subscription.Id);

            if (company is null) return;

            company.SubscriptionStatus = SubscriptionStatus.Canceled;
            company.IsActive = false;

            await _unitOfWork.Companies.UpdateAsync(company);
            await _unitOfWork.CompleteAsync();

            _logger.LogInformation("Company {CompanyId} subscription deleted — deactivated", company.Id);
            // The super-admin notice is sent after the commit, so the deactivation is already
            // saved if notifying fails.
            await _inApp.CreateForSuperAdminsAsync(
                "Subscription Canceled",
                $"{company.CompanyName} subscription was canceled via Stripe.",
                "SubscriptionCanceled",
                relatedEntityUrl: $"/Companies/Details/{company.Id}");
        }

        /// <summary>
        /// The company is matched by invoice customer id. Only the status changes to GracePeriod;
        /// the end date and plan are untouched.
        /// </summary>
        private async Task HandleInvoicePaymentFailedAsync(Event stripeEvent)
        {
            if (stripeEvent.Data.Object is not Invoice invoice) return;

            // An invoice without a customer id is ignored.
            if (string.IsNullOrEmpty(invoice.CustomerId)) return;

            var company = await _unitOfWork.Companies.FirstOrDefaultAsync(
                c => c.StripeCustomerId == invoice.CustomerId);

            if (company is null) return;

            company.SubscriptionStatus = SubscriptionStatus.GracePeriod;
            await _unitOfWork.Companies.UpdateAsync(company);
            await _unitOfWork.CompleteAsync();

            _logger.LogWarning("Company {CompanyId} payment failed — set to grace period", company.Id);
            // As with deletion, super admins are notified after the status is committed.
            await _inApp.CreateForSuperAdminsAsync(
                "Subscription Payment Failed",
                $"{company.CompanyName} subscription payment failed — moved to grace period.",
                "PaymentFailed",
                relatedEntityUrl: $"/Companies/Details/{company.Id}");
        }
    }
}
