using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;

namespace PowderCoating.Tests;

/// <summary>Stripe subscriptions and Connect payments against the Stripe stand-in.</summary>
[Collection(AppCollection.Name)]
public class StripeTests(AppFixture app)
{
    /// <summary>
    /// The app appends session_id={CHECKOUT_SESSION_ID} to this URL, so tests compare against that
    /// longer form.
    /// </summary>
    private const string Success = "https://app.example/billing/done";
    private const string Cancel = "https://app.example/billing";
    /// <summary>
    /// Plan values are passed to the services as ints, so the enum is cast once here.
    /// </summary>
    private const int Pro = (int)SubscriptionPlan.Pro;

    [Fact]
    public async Task UpgradeCheckout_UnpaidChangesNothing_CompletedSetsPlanStatusIdsAndPeriodEnd()
    {
        // The company starts Expired, so the test can tell whether the unpaid fulfilment changed
        // anything.
        var company = await TestData.AddCompanyAsync(app, "UPG", c =>
        {
            c.PrimaryContactEmail = "owner@upg.example";
            c.SubscriptionStatus = SubscriptionStatus.Expired;
        });
        await using var scope = app.RequestScope(await TestData.AddUserAsync(app, company));
        var stripe = scope.ServiceProvider.GetRequiredService<IStripeService>();

        // The first checkout creates the Stripe customer; the second must reuse it, which is why
        // exactly one customer request is expected below.
        await stripe.CreateCheckoutSessionAsync(company.Id, Pro, false, Success, Cancel);
        // Success URL already has a query, so the session id is joined with & rather than ?.
        var url = await stripe.CreateCheckoutSessionAsync(company.Id, Pro, false, Success + "?x=1", Cancel);
        var sessionId = url.Split('/')[^1];

        var sent = await StripeSentAsync();
        // Customer requests carry metadata[companyId], which ties the customer to this company.
        var customers = sent.Where(s => s.Path == "/v1/customers" && Field(s, "metadata[companyId]") == company.Id.ToString()).ToList();
        Assert.Single(customers);
        Assert.Equal("owner@upg.example", Field(customers[0], "email"));
        // "?x=1" plus "&session_id={CHECKOUT_SESSION_ID}" gives the exact success_url the app must
        // send.
        var session = sent.Single(s => s.Path == "/v1/checkout/sessions" && Field(s, "success_url") == Success + "?x=1&session_id={CHECKOUT_SESSION_ID}");
        Assert.Equal("price_fixture_pro", Field(session, "line_items[0][price]"));
        Assert.Equal("subscription", Field(session, "mode"));
        Assert.Equal(Pro.ToString(), Field(session, "metadata[plan]"));
        // The customer id the app stored on the company must be the same one given to the session.
        var customerId = (await LoadAsync(company.Id)).StripeCustomerId;
        Assert.Equal(customerId, Field(session, "customer"));

        // The session is not paid yet, so fulfilment must leave the plan, status and subscription
        // id as they were.
        await stripe.FulfillCheckoutAsync(sessionId);
        var unpaid = await LoadAsync(company.Id);
        Assert.Equal((SubscriptionPlan.Starter, SubscriptionStatus.Expired, (string?)null), ((SubscriptionPlan)unpaid.SubscriptionPlan, unpaid.SubscriptionStatus, unpaid.StripeSubscriptionId));

        var subscriptionId = await CompleteCheckoutAsync(url);
        await stripe.FulfillCheckoutAsync(sessionId);
        var paid = await LoadAsync(company.Id);
        Assert.Equal(Pro, paid.SubscriptionPlan);
        Assert.Equal(SubscriptionStatus.Active, paid.SubscriptionStatus);
        Assert.Equal(customerId, paid.StripeCustomerId);
        Assert.Equal(subscriptionId, paid.StripeSubscriptionId);
        // A monthly plan's end date lands about one month from now; five minutes either way covers
        // the test's run time.
        Assert.InRange(paid.SubscriptionEndDate!.Value, DateTime.UtcNow.AddMonths(1).AddMinutes(-5), DateTime.UtcNow.AddMonths(1).AddMinutes(5));
    }

    [Fact]
    public async Task RegistrationCheckout_CompletedSessionActivatesTheNewCompany()
    {
        // No signed-in user, as in a sign-up before the company exists.
        await using var scope = app.RequestScope(null);
        var stripe = scope.ServiceProvider.GetRequiredService<IStripeService>();
        var url = await stripe.CreateRegistrationCheckoutSessionAsync(Pro, false, "founder@reg.example", "Reg Co", Success, Cancel);

        // A registration session is found by customer_email, since there is no company or customer
        // yet.
        var session = (await StripeSentAsync()).Single(s => s.Path == "/v1/checkout/sessions" && Field(s, "customer_email") == "founder@reg.example");
        // Registration sessions carry metadata[registration] = "true", which later separates them
        // from upgrade sessions.
        Assert.Equal(("true", Pro.ToString(), "price_fixture_pro"), (Field(session, "metadata[registration]"), Field(session, "metadata[plan]"), Field(session, "line_items[0][price]")));

        var subscriptionId = await CompleteCheckoutAsync(url);
        // The company is created only after payment and starts Inactive; fulfilment must turn it
        // Active.
        var company = await TestData.AddCompanyAsync(app, "REG", c => c.SubscriptionStatus = SubscriptionStatus.Inactive);
        // Fulfilment is given the session id, the new company and the plan it expects.
        await stripe.FulfillRegistrationCheckoutAsync(url.Split('/')[^1], company.Id, Pro);

        var paid = await LoadAsync(company.Id);
        Assert.Equal((Pro, SubscriptionStatus.Active, subscriptionId), (paid.SubscriptionPlan, paid.SubscriptionStatus, paid.StripeSubscriptionId));
        // A customer id, beginning "cus_", is stored even though the app never created a customer
        // itself.
        Assert.StartsWith("cus_", paid.StripeCustomerId);
        Assert.True(paid.SubscriptionEndDate > DateTime.UtcNow.AddDays(27));
    }

    [Fact]
    public async Task RegistrationFulfilment_RefusesUnpaidUpgradeOtherPlanAndSubscriptionOfAnotherCompany()
    {
        await using var scope = app.RequestScope(null);
        var stripe = scope.ServiceProvider.GetRequiredService<IStripeService>();
        // Owner is the company that will take the registration; other must be refused every time.
        var owner = await TestData.AddCompanyAsync(app, "RGA");
        var other = await TestData.AddCompanyAsync(app, "RGB", c => c.SubscriptionStatus = SubscriptionStatus.Inactive);
        var registration = (await stripe.CreateRegistrationCheckoutSessionAsync(Pro, false, "rg@reg.example", "Rg", Success, Cancel)).Split('/')[^1];
        // A paid upgrade session, used to show a non-registration session is refused.
        var upgrade = await stripe.CreateCheckoutSessionAsync(other.Id, Pro, false, Success, Cancel);
        await CompleteCheckoutAsync(upgrade);

        // Each refused call below changes nothing, which the final check on other proves.
        await stripe.FulfillRegistrationCheckoutAsync(registration, other.Id, Pro); // not paid
        await stripe.FulfillRegistrationCheckoutAsync(upgrade.Split('/')[^1], other.Id, Pro); // not a registration
        await CompleteCheckoutAsync(registration);
        // The session was paid for Pro, so asking for Basic is refused.
        await stripe.FulfillRegistrationCheckoutAsync(registration, other.Id, (int)SubscriptionPlan.Basic); // plan differs
        // This fulfilment succeeds and binds the registration's subscription to owner.
        await stripe.FulfillRegistrationCheckoutAsync(registration, owner.Id, Pro);
        // Once owner holds the subscription, the same session cannot activate a second company.
        await stripe.FulfillRegistrationCheckoutAsync(registration, other.Id, Pro); // owned by another company

        var untouched = await LoadAsync(other.Id);
        Assert.Equal((SubscriptionStatus.Inactive, (string?)null), (untouched.SubscriptionStatus, untouched.StripeSubscriptionId));
        Assert.Equal(SubscriptionStatus.Active, (await LoadAsync(owner.Id)).SubscriptionStatus);
    }

    [Fact]
    public async Task SyncSubscription_TakesStatusPeriodEndAndPlanFromStripe()
    {
        // Enterprise gets an annual price so the checkout below can use the annual option.
        await SetAnnualPriceAsync(SubscriptionPlan.Enterprise, "price_fixture_enterprise_year");
        var company = await TestData.AddCompanyAsync(app, "SYN");
        string url;
        await using (var checkout = app.RequestScope(null))
            url = await checkout.ServiceProvider.GetRequiredService<IStripeService>().CreateCheckoutSessionAsync(company.Id, (int)SubscriptionPlan.Enterprise, true, Success, Cancel);
        var subscriptionId = await CompleteCheckoutAsync(url);
        // The subscription id is stored directly, because the test skips fulfilment and goes
        // straight to sync.
        await using (var db = app.RawContext())
        {
            var row = await db.Companies.IgnoreQueryFilters().SingleAsync(c => c.Id == company.Id);
            row.StripeSubscriptionId = subscriptionId;
            await db.SaveChangesAsync();
        }
        (await app.StandIn.PostAsync($"/standin/stripe/subscriptions/{subscriptionId}/status/past_due", null)).EnsureSuccessStatusCode();

        await using var scope = app.RequestScope(null);
        await scope.ServiceProvider.GetRequiredService<IStripeService>().SyncSubscriptionAsync(company.Id);

        var synced = await LoadAsync(company.Id);
        Assert.Equal((int)SubscriptionPlan.Enterprise, synced.SubscriptionPlan);
        // Stripe's past_due is stored as GracePeriod.
        Assert.Equal(SubscriptionStatus.GracePeriod, synced.SubscriptionStatus);
        // The end date comes from the subscription's current period, which is more than 27 days
        // away.
        Assert.True(synced.SubscriptionEndDate > DateTime.UtcNow.AddDays(27));
    }

    [Fact]
    public async Task CustomerPortal_ReturnsThePortalUrlForTheCustomer()
    {
        var company = await TestData.AddCompanyAsync(app, "POR");
        await using var scope = app.RequestScope(null);
        var stripe = scope.ServiceProvider.GetRequiredService<IStripeService>();
        // Checkout is used only to make the app create and store a Stripe customer.
        await stripe.CreateCheckoutSessionAsync(company.Id, Pro, false, Success, Cancel);
        var customerId = (await LoadAsync(company.Id)).StripeCustomerId!;

        var url = await stripe.CreateCustomerPortalSessionAsync(customerId, "https://app.example/settings");

        Assert.Contains("/standin/stripe/billing_portal/bps_", url);
        var portal = (await StripeSentAsync()).Single(s => s.Path == "/v1/billing_portal/sessions" && Field(s, "customer") == customerId);
        Assert.Equal("https://app.example/settings", Field(portal, "return_url"));
    }

    [Fact]
    public async Task Webhook_SubscriptionUpdated_MatchesByCustomerAndStoresEndAndStatus()
    {
        // Each company gets its own customer id, so the webhook lookup can only match this one.
        var company = await TestData.AddCompanyAsync(app, "WHU", c => c.StripeCustomerId = "cus_whu" + c.CompanyCode);
        // Stripe sends period ends as Unix seconds; the app must turn this into the stored UTC
        // DateTime.
        var end = DateTimeOffset.UtcNow.AddDays(40).ToUnixTimeSeconds();
        var subscription = new JsonObject
        {
            ["id"] = "sub_whu" + company.CompanyCode, ["object"] = "subscription", ["customer"] = company.StripeCustomerId,
            ["status"] = "past_due", ["cancel_at_period_end"] = false,
            ["items"] = new JsonObject { ["object"] = "list", ["data"] = new JsonArray(new JsonObject { ["object"] = "subscription_item", ["current_period_end"] = end }) },
        };

        Assert.Equal(HttpStatusCode.OK, await PostWebhookAsync("customer.subscription.updated", subscription));
        var updated = await LoadAsync(company.Id);
        // The event is matched by customer id, and the subscription id is then stored from the
        // event.
        Assert.Equal(("sub_whu" + company.CompanyCode, SubscriptionStatus.GracePeriod), (updated.StripeSubscriptionId, updated.SubscriptionStatus));
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(end).UtcDateTime, updated.SubscriptionEndDate);

        // The same object is changed and sent again.
        subscription["status"] = "active";
        subscription["cancel_at_period_end"] = true;
        Assert.Equal(HttpStatusCode.OK, await PostWebhookAsync("customer.subscription.updated", subscription));
        // Active plus cancel_at_period_end = true is stored as Canceled, not Active.
        Assert.Equal(SubscriptionStatus.Canceled, (await LoadAsync(company.Id)).SubscriptionStatus);
    }

    [Fact]
    public async Task Webhook_SubscriptionDeleted_CancelsDeactivatesAndNoticesSuperAdmins()
    {
        // This event is matched by subscription id, so only that is set on the company.
        var company = await TestData.AddCompanyAsync(app, "WHD", c => c.StripeSubscriptionId = "sub_whd" + c.CompanyCode);
        var subscription = new JsonObject { ["id"] = company.StripeSubscriptionId, ["object"] = "subscription", ["status"] = "canceled" };

        Assert.Equal(HttpStatusCode.OK, await PostWebhookAsync("customer.subscription.deleted", subscription));

        var deleted = await LoadAsync(company.Id);
        // Deleting the subscription both cancels it and marks the company inactive.
        Assert.Equal((SubscriptionStatus.Canceled, false), (deleted.SubscriptionStatus, deleted.IsActive));
        await using var db = app.RawContext();
        // The notice is found by the link to this company's details page, which is unique to the
        // test.
        var notice = await db.InAppNotifications.IgnoreQueryFilters().SingleAsync(n => n.Link == $"/Companies/Details/{company.Id}");
        Assert.Equal(("Subscription Canceled", "SubscriptionCanceled"), (notice.Title, notice.NotificationType));
    }

    [Fact]
    public async Task Webhook_PaymentFailedSetsGracePeriod_BadSignatureIsRefusedAndChangesNothing()
    {
        var company = await TestData.AddCompanyAsync(app, "WHF", c => c.StripeCustomerId = "cus_whf" + c.CompanyCode);
        var invoice = new JsonObject { ["id"] = "in_whf" + company.CompanyCode, ["object"] = "invoice", ["customer"] = company.StripeCustomerId };

        // Signed with a secret other than the app's, the event is refused with 400 and the company
        // stays Active.
        Assert.Equal(HttpStatusCode.BadRequest, await PostWebhookAsync("invoice.payment_failed", invoice, "whsec_wrong"));
        Assert.Equal(SubscriptionStatus.Active, (await LoadAsync(company.Id)).SubscriptionStatus);

        Assert.Equal(HttpStatusCode.OK, await PostWebhookAsync("invoice.payment_failed", invoice));
        // With a valid signature the same event sets GracePeriod and adds a PaymentFailed notice.
        Assert.Equal(SubscriptionStatus.GracePeriod, (await LoadAsync(company.Id)).SubscriptionStatus);
        await using var db = app.RawContext();
        Assert.Equal("PaymentFailed", (await db.InAppNotifications.IgnoreQueryFilters().SingleAsync(n => n.Link == $"/Companies/Details/{company.Id}")).NotificationType);
    }

    [Fact]
    public async Task StripeService_RefusesMissingOrProductPriceIdMissingCompanyAndMissingSubscription()
    {
        // Basic's annual price is set to a prod_ id, which the service must refuse as not a price
        // id.
        await SetAnnualPriceAsync(SubscriptionPlan.Basic, "prod_fixture_basic");
        var company = await TestData.AddCompanyAsync(app, "REF");
        await using var scope = app.RequestScope(null);
        var stripe = scope.ServiceProvider.GetRequiredService<IStripeService>();

        // Pro has no annual price, so the checkout is refused with this message.
        var noAnnual = await Assert.ThrowsAsync<InvalidOperationException>(() => stripe.CreateCheckoutSessionAsync(company.Id, Pro, true, Success, Cancel));
        Assert.StartsWith("No Stripe price ID configured for the Pro plan", noAnnual.Message);
        var noMonthly = await Assert.ThrowsAsync<InvalidOperationException>(() => stripe.CreateRegistrationCheckoutSessionAsync((int)SubscriptionPlan.Basic, false, "r@ref.example", "Ref", Success, Cancel));
        Assert.StartsWith("No Stripe price ID configured for the Basic plan", noMonthly.Message);
        // The bad prod_ id is quoted in the error.
        var product = await Assert.ThrowsAsync<InvalidOperationException>(() => stripe.CreateCheckoutSessionAsync(company.Id, (int)SubscriptionPlan.Basic, true, Success, Cancel));
        Assert.Contains("'prod_fixture_basic'", product.Message);
        var productRegistration = await Assert.ThrowsAsync<InvalidOperationException>(() => stripe.CreateRegistrationCheckoutSessionAsync((int)SubscriptionPlan.Basic, true, "r@ref.example", "Ref", Success, Cancel));
        Assert.Contains("must start with 'price_'", productRegistration.Message);
        // Every refusal came before a Stripe customer was created, so none was stored.
        Assert.Null((await LoadAsync(company.Id)).StripeCustomerId);

        // Company id -1 does not exist; both checkout and sync report it the same way.
        Assert.Equal("Company -1 not found", (await Assert.ThrowsAsync<InvalidOperationException>(() => stripe.CreateCheckoutSessionAsync(-1, Pro, false, Success, Cancel))).Message);
        Assert.Equal("Company -1 not found", (await Assert.ThrowsAsync<InvalidOperationException>(() => stripe.SyncSubscriptionAsync(-1))).Message);
        // A company with no stored subscription id cannot be synced.
        Assert.StartsWith("No Stripe subscription ID on record", (await Assert.ThrowsAsync<InvalidOperationException>(() => stripe.SyncSubscriptionAsync(company.Id))).Message);
    }

    [Fact]
    public async Task Connect_OAuthUrlThenCallbackStoresAccountThenDisconnectClearsIt()
    {
        var company = await TestData.AddCompanyAsync(app, "CON");
        await using var scope = app.RequestScope(await TestData.AddUserAsync(app, company));
        var connect = scope.ServiceProvider.GetRequiredService<IStripeConnectService>();

        // The redirect URI is percent-encoded whole, query included, and the state comes last.
        var url = connect.GetOAuthUrl(company.Id, "https://app.example/connect?a=1");
        Assert.StartsWith("https://connect.stripe.com/oauth/authorize?response_type=code&client_id=ca_fixture&scope=read_write&redirect_uri=https%3A%2F%2Fapp.example%2Fconnect%3Fa%3D1&state=", url);

        // The state is taken from the issued URL; "ac_" plus the company code stands for the code
        // returned to the callback.
        Assert.Equal((true, (string?)null), await connect.HandleOAuthCallbackAsync("ac_" + company.CompanyCode, url.Split("&state=")[1], company.Id));
        var connected = await LoadAsync(company.Id);
        Assert.Equal(StripeConnectStatus.Active, connected.StripeConnectStatus);
        Assert.StartsWith("acct_", connected.StripeAccountId);

        // Disconnecting clears the account id, sets NotConnected and sends a deauthorize request
        // with the client id.
        Assert.Equal((true, (string?)null), await connect.DisconnectAsync(company.Id));
        var disconnected = await LoadAsync(company.Id);
        Assert.Equal((StripeConnectStatus.NotConnected, (string?)null), (disconnected.StripeConnectStatus, disconnected.StripeAccountId));
        var deauthorize = (await StripeSentAsync()).Single(s => s.Path == "/oauth/deauthorize" && Field(s, "stripe_user_id") == connected.StripeAccountId);
        Assert.Equal(("ca_fixture", 200), (Field(deauthorize, "client_id"), deauthorize.Status));
    }

    [Fact]
    public async Task Connect_RefusesMissingCompanyAndAUsedCode()
    {
        var company = await TestData.AddCompanyAsync(app, "CNR");
        await using var scope = app.RequestScope(null);
        var connect = scope.ServiceProvider.GetRequiredService<IStripeConnectService>();

        // A state this session was not issued, such as the bare company id, is refused before the code is used.
        Assert.Equal((false, "Invalid OAuth state."), await connect.HandleOAuthCallbackAsync("ac_" + company.CompanyCode, company.Id.ToString(), company.Id));
        // IssueState gives a fresh, valid state for company -1, so the refusal comes from the
        // missing company, not the state.
        Assert.Equal((false, "Company not found."), await connect.HandleOAuthCallbackAsync("ac_" + company.CompanyCode, IssueState(connect, -1), -1));
        var reused = await connect.HandleOAuthCallbackAsync("ac_" + company.CompanyCode, IssueState(connect, company.Id), company.Id);
        Assert.False(reused.Success);
        Assert.Contains("Authorization code does not exist", reused.Error);
        Assert.Equal(StripeConnectStatus.NotConnected, (await LoadAsync(company.Id)).StripeConnectStatus);
        Assert.Equal((false, "Company not found."), await connect.DisconnectAsync(-1));
    }

    [Fact]
    public async Task PaymentIntents_InvoiceAndDepositOnTheConnectedAccount_InCentsWithSurchargeAndMetadata()
    {
        var company = await TestData.AddCompanyAsync(app, "PAY");
        await using var scope = app.RequestScope(null);
        var connect = scope.ServiceProvider.GetRequiredService<IStripeConnectService>();
        // Connects the company first so there is an account to take payments on.
        await connect.HandleOAuthCallbackAsync("ac_" + company.CompanyCode, IssueState(connect, company.Id), company.Id);
        var account = (await LoadAsync(company.Id)).StripeAccountId!;

        // 100.10 + 3.005 gives 103.105; the surcharge is rounded to 3.01, so the total sent is
        // 103.11, or 10311 cents.
        var invoice = await connect.CreatePaymentIntentAsync(account, 100.10m, 3.005m, "USD", "payer@pay.example", "INV-77", 77);
        // 50 + 1.50 = 51.50, sent as 5150 cents; currency codes are sent in lower case.
        var deposit = await connect.CreateDepositPaymentIntentAsync(account, 50m, 1.50m, "CAD", "payer@pay.example", "Q-88", 88);

        Assert.True(invoice.Success && deposit.Success);
        Assert.StartsWith(invoice.PaymentIntentId + "_secret_", invoice.ClientSecret);
        // Both requests carry the connected account in the Stripe-Account header, so they are
        // charged to that account.
        var sent = (await StripeSentAsync()).Where(s => s.Path == "/v1/payment_intents" && s.StripeAccount == account).ToList();
        Assert.Equal(2, sent.Count);
        Assert.Equal(("10311", "usd", "payer@pay.example", "Invoice INV-77", "true"),
            (Field(sent[0], "amount"), Field(sent[0], "currency"), Field(sent[0], "receipt_email"), Field(sent[0], "description"), Field(sent[0], "automatic_payment_methods[enabled]")));
        // The invoice id and number go into metadata, along with the surcharge rounded to two
        // places.
        Assert.Equal(("77", "INV-77", "3.01"), (Field(sent[0], "metadata[invoice_id]"), Field(sent[0], "metadata[invoice_number]"), Field(sent[0], "metadata[surcharge_amount]")));
        Assert.Equal(("5150", "cad", "Deposit for quote Q-88"), (Field(sent[1], "amount"), Field(sent[1], "currency"), Field(sent[1], "description")));
        Assert.Equal(("deposit", "88", "Q-88", "1.50"), (Field(sent[1], "metadata[type]"), Field(sent[1], "metadata[quote_id]"), Field(sent[1], "metadata[quote_number]"), Field(sent[1], "metadata[surcharge_amount]")));

        var refused = await connect.CreatePaymentIntentAsync("acct_unknown", 10m, 0m, "usd", "payer@pay.example", "INV-78", 78);
        Assert.Equal((false, (string?)null, (string?)null), (refused.Success, refused.ClientSecret, refused.PaymentIntentId));
        Assert.Contains("acct_unknown", refused.Error);
    }

    /// <summary>
    /// Every call to GetOAuthUrl issues a new state, and this takes the part after "&amp;state=".
    /// </summary>
    private static string IssueState(IStripeConnectService connect, int companyId) =>
        connect.GetOAuthUrl(companyId, "https://app.example/connect").Split("&state=")[1];

    private async Task<Company> LoadAsync(int companyId)
    {
        await using var db = app.RawContext();
        // IgnoreQueryFilters reaches any company, and AsNoTracking reads the saved values fresh
        // each time.
        return await db.Companies.IgnoreQueryFilters().AsNoTracking().SingleAsync(c => c.Id == companyId);
    }

    /// <summary>The test's own payment of a checkout at the stand-in; returns the new subscription id.</summary>
    private async Task<string> CompleteCheckoutAsync(string checkoutUrl)
    {
        var response = await app.StandIn.PostAsync($"/standin/stripe/checkout/{checkoutUrl.Split('/')[^1]}/complete", null);
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!["subscription"]!.ToString();
    }

    private async Task SetAnnualPriceAsync(SubscriptionPlan plan, string priceId)
    {
        await using var db = app.RawContext();
        // Changes the plan's annual price id in the database so the services read it on their next
        // call.
        var config = await db.SubscriptionPlanConfigs.IgnoreQueryFilters().SingleAsync(c => c.Plan == (int)plan);
        config.StripePriceIdAnnual = priceId;
        await db.SaveChangesAsync();
    }

    /// <summary>Posts an event signed as Stripe signs it (HMAC-SHA256 of "{t}.{json}") to the program's webhook endpoint.</summary>
    private async Task<HttpStatusCode> PostWebhookAsync(string type, JsonObject dataObject, string secret = "whsec_fixture")
    {
        // Wraps the object in a Stripe event envelope; api_version uses the library's own version
        // so the app's event parsing does not reject it.
        var json = new JsonObject
        {
            ["id"] = "evt_" + Guid.NewGuid().ToString("N"), ["object"] = "event", ["api_version"] = Stripe.StripeConfiguration.ApiVersion,
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["livemode"] = false, ["type"] = type,
            ["data"] = new JsonObject { ["object"] = dataObject.DeepClone() },
        }.ToJsonString();
        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The signature is the lower-case hex HMAC-SHA256 of "{timestamp}.{json}", keyed with the
        // secret; a different secret gives a signature the app refuses.
        var signature = Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes($"{timestamp}.{json}")));
        using var client = app.CreateClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, "/api/stripe/webhook") { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        // Stripe's header format: the timestamp as t and the signature as v1.
        request.Headers.Add("Stripe-Signature", $"t={timestamp},v1={signature}");
        return (await client.SendAsync(request)).StatusCode;
    }

    private async Task<List<Sent>> StripeSentAsync() =>
        (await app.StandIn.GetFromJsonAsync<List<Sent>>("/standin/sent?service=stripe"))!;

    /// <summary>
    /// Returns null when the call had no body or no such form field.
    /// </summary>
    private static string? Field(Sent sent, string key) => sent.Body?[key]?.ToString();

    private sealed record Sent(string Path, JsonObject? Body, string? StripeAccount, int Status);
}
