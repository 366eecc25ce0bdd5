// Stands in for the Stripe API and Stripe Connect OAuth, only the calls StripeService and
// StripeConnectService make through Stripe.net: form-encoded requests, JSON objects in reply.
// Billing answers unpaid: a checkout session stays open/unpaid with no subscription until a test's own
// POST /standin/stripe/checkout/{id}/complete; payment intents are created unpaid.
using System.Text.Json.Nodes;

namespace ServiceStandIns;

/// <summary>The Stripe objects the stand-in has created, by id.</summary>
public sealed class StripeData
{
    public Dictionary<string, JsonObject> Objects { get; } = [];
    public Dictionary<string, string> SessionPrices { get; } = [];
    public HashSet<string> UsedCodes { get; } = [];
    public HashSet<string> ConnectedAccounts { get; } = [];
}

public static class StripeStandIn
{
    /// <summary>
    /// No endpoint here reads the Authorization header, so any secret key or none is accepted.
    /// Stripe instead answers 401 to a request without a valid key.
    /// </summary>
    public static void MapStripe(this WebApplication app)
    {
        app.MapPost("/v1/customers", (HttpContext context, StandInState state) =>
        {
            var form = StandInServer.FormOf(context);
            lock (state)
                return Ok(Create(state.Stripe, NewId("cus"), "customer", new JsonObject
                {
                    ["email"] = Field(form, "email"),
                    ["name"] = Field(form, "name"),
                    ["metadata"] = Metadata(form),
                }));
        });

        app.MapPost("/v1/checkout/sessions", (HttpContext context, StandInState state) =>
        {
            var form = StandInServer.FormOf(context);
            var customer = Field(form, "customer");
            // Only the first line item's price is read; further line items and all quantities are
            // ignored. Stripe's session keeps every line item.
            var price = Field(form, "line_items[0][price]");
            lock (state)
            {
                if (customer is not null && !state.Stripe.Objects.ContainsKey(customer))
                    return Error(400, $"No such customer: '{customer}'", "customer");
                if (Field(form, "mode") is null) return Error(400, "Missing required param: mode.", "mode");
                if (price is null) return Error(400, "Missing required param: line_items.", "line_items");

                var id = NewId("cs_test");
                state.Stripe.SessionPrices[id] = price;
                return Ok(Create(state.Stripe, id, "checkout.session", new JsonObject
                {
                    ["mode"] = Field(form, "mode"),
                    ["status"] = "open",
                    ["payment_status"] = "unpaid",
                    ["customer"] = customer,
                    ["customer_email"] = Field(form, "customer_email"),
                    ["subscription"] = null,
                    ["success_url"] = Field(form, "success_url"),
                    ["cancel_url"] = Field(form, "cancel_url"),
                    ["metadata"] = Metadata(form),
                    ["url"] = $"{context.Request.Scheme}://{context.Request.Host}/standin/stripe/checkout/{id}",
                    ["expires_at"] = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds(),
                }));
            }
        });

        app.MapGet("/v1/checkout/sessions/{id}", (HttpContext context, StandInState state, string id) =>
            Retrieve(context, state, id, "checkout.session"));

        app.MapGet("/v1/subscriptions/{id}", (HttpContext context, StandInState state, string id) =>
            Retrieve(context, state, id, "subscription"));

        app.MapPost("/v1/billing_portal/sessions", (HttpContext context, StandInState state) =>
        {
            var form = StandInServer.FormOf(context);
            var customer = Field(form, "customer");
            lock (state)
            {
                if (customer is null || !state.Stripe.Objects.ContainsKey(customer))
                    return Error(400, $"No such customer: '{customer}'", "customer");
                var id = NewId("bps");
                return Ok(Create(state.Stripe, id, "billing_portal.session", new JsonObject
                {
                    ["customer"] = customer,
                    ["return_url"] = Field(form, "return_url"),
                    ["url"] = $"{context.Request.Scheme}://{context.Request.Host}/standin/stripe/billing_portal/{id}",
                }));
            }
        });

        app.MapPost("/v1/payment_intents", (HttpContext context, StandInState state) =>
        {
            var form = StandInServer.FormOf(context);
            // The Stripe-Account header is checked only on this endpoint, and the others ignore
            // it. Stripe runs any request carrying it against that connected account.
            var account = context.Request.Headers["Stripe-Account"].ToString();
            lock (state)
            {
                // A connected account is known only after its OAuth exchange, as on Stripe.
                if (account.Length > 0 && !state.Stripe.ConnectedAccounts.Contains(account))
                    return Error(403, $"The provided key does not have access to account '{account}' (or that account does not exist).", null, "account_invalid");
                if (!long.TryParse(Field(form, "amount"), out var amount))
                    return Error(400, "Missing required param: amount.", "amount");
                if (Field(form, "currency") is null) return Error(400, "Missing required param: currency.", "currency");

                var id = NewId("pi");
                return Ok(Create(state.Stripe, id, "payment_intent", new JsonObject
                {
                    ["amount"] = amount,
                    ["currency"] = Field(form, "currency"),
                    ["status"] = "requires_payment_method",
                    ["client_secret"] = $"{id}_secret_{Guid.NewGuid():N}",
                    ["receipt_email"] = Field(form, "receipt_email"),
                    ["description"] = Field(form, "description"),
                    ["metadata"] = Metadata(form),
                    ["automatic_payment_methods"] = Field(form, "automatic_payment_methods[enabled]") == "true"
                        ? new JsonObject { ["enabled"] = true } : null,
                }));
            }
        });

        // Connect OAuth: any code not yet used is exchanged once for a new connected account.
        app.MapPost("/oauth/token", (HttpContext context, StandInState state) =>
        {
            var form = StandInServer.FormOf(context);
            var code = Field(form, "code");
            if (Field(form, "grant_type") != "authorization_code")
                return OAuthError(400, "unsupported_grant_type", "Only grant_type authorization_code is supported.");
            lock (state)
            {
                if (string.IsNullOrEmpty(code) || !state.Stripe.UsedCodes.Add(code))
                    return OAuthError(400, "invalid_grant", $"Authorization code does not exist: {code}");
                var account = NewId("acct");
                state.Stripe.ConnectedAccounts.Add(account);
                return Ok(new JsonObject
                {
                    ["access_token"] = NewId("standin_access"),
                    ["refresh_token"] = NewId("standin_refresh"),
                    ["token_type"] = "bearer",
                    ["scope"] = "read_write",
                    ["livemode"] = false,
                    ["stripe_user_id"] = account,
                    ["stripe_publishable_key"] = NewId("standin_publishable"),
                });
            }
        });

        app.MapPost("/oauth/deauthorize", (HttpContext context, StandInState state) =>
        {
            var account = Field(StandInServer.FormOf(context), "stripe_user_id");
            lock (state)
            {
                if (account is null || !state.Stripe.ConnectedAccounts.Remove(account))
                    return OAuthError(401, "invalid_client", $"This application is not connected to stripe account {account}, or that account does not exist.");
                return Ok(new JsonObject { ["stripe_user_id"] = account });
            }
        });

        // A test's own call: the customer "pays" the checkout. The session becomes complete/paid, a
        // customer is created if it had none, and an active subscription on the session's price begins.
        app.MapPost("/standin/stripe/checkout/{id}/complete", (StandInState state, string id) =>
        {
            lock (state)
            {
                var data = state.Stripe;
                if (!data.Objects.TryGetValue(id, out var session) || session["object"]?.ToString() != "checkout.session")
                    return Error(404, $"No such checkout.session: '{id}'", "id", "resource_missing");
                if (session["status"]?.ToString() != "open")
                    return Error(400, $"Checkout session '{id}' is not open.", "id");

                var customer = session["customer"]?.ToString()
                    ?? Create(data, NewId("cus"), "customer", new JsonObject
                    {
                        ["email"] = session["customer_email"]?.ToString(),
                        ["metadata"] = new JsonObject(),
                    })["id"]!.ToString();
                var subscriptionId = NewId("sub");
                var now = DateTimeOffset.UtcNow;
                // The period always runs one month from now, whatever the price. Stripe sets it
                // from the price's recurring interval, such as a year for a yearly price.
                Create(data, subscriptionId, "subscription", new JsonObject
                {
                    ["customer"] = customer,
                    ["status"] = "active",
                    ["cancel_at_period_end"] = false,
                    ["start_date"] = now.ToUnixTimeSeconds(),
                    ["metadata"] = new JsonObject(),
                    ["items"] = new JsonObject
                    {
                        ["object"] = "list",
                        ["data"] = new JsonArray(new JsonObject
                        {
                            ["id"] = NewId("si"),
                            ["object"] = "subscription_item",
                            ["subscription"] = subscriptionId,
                            ["quantity"] = 1,
                            ["price"] = new JsonObject { ["id"] = data.SessionPrices[id], ["object"] = "price" },
                            ["current_period_start"] = now.ToUnixTimeSeconds(),
                            ["current_period_end"] = now.AddMonths(1).ToUnixTimeSeconds(),
                        }),
                        ["has_more"] = false,
                        ["url"] = $"/v1/subscription_items?subscription={subscriptionId}",
                    },
                });
                session["status"] = "complete";
                session["payment_status"] = "paid";
                session["customer"] = customer;
                session["subscription"] = subscriptionId;
                return Ok(session);
            }
        });

        // A test's own call: Stripe moves a subscription to another status (e.g. past_due after a failed renewal).
        app.MapPost("/standin/stripe/subscriptions/{id}/status/{status}", (StandInState state, string id, string status) =>
        {
            lock (state)
            {
                if (!state.Stripe.Objects.TryGetValue(id, out var subscription) || subscription["object"]?.ToString() != "subscription")
                    return Error(404, $"No such subscription: '{id}'", "id", "resource_missing");
                subscription["status"] = status;
                return Ok(subscription);
            }
        });
    }

    /// <summary>GET of one object; <c>expand[]</c> entries naming a top-level field holding a known id replace the id with that object.</summary>
    private static IResult Retrieve(HttpContext context, StandInState state, string id, string objectName)
    {
        lock (state)
        {
            if (!state.Stripe.Objects.TryGetValue(id, out var found) || found["object"]?.ToString() != objectName)
                return Error(404, $"No such {objectName}: '{id}'", "id", "resource_missing");
            var reply = found.DeepClone().AsObject();
            foreach (var (key, value) in context.Request.Query)
            {
                if (!key.StartsWith("expand[")) continue;
                // Only a top-level field name is expanded. A dotted path into a nested object
                // matches no key and leaves the reply unchanged, whereas Stripe expands nested
                // paths.
                var field = value.ToString();
                if (reply[field] is JsonValue idValue && state.Stripe.Objects.TryGetValue(idValue.ToString(), out var expanded))
                    reply[field] = expanded.DeepClone();
            }
            return Ok(reply);
        }
    }

    private static JsonObject Create(StripeData data, string id, string objectName, JsonObject fields)
    {
        var created = new JsonObject
        {
            ["id"] = id,
            ["object"] = objectName,
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["livemode"] = false,
        };
        foreach (var (key, value) in fields.ToList())
        {
            fields.Remove(key);
            created[key] = value;
        }
        data.Objects[id] = created;
        return created;
    }

    private static string NewId(string prefix) => $"{prefix}_{Guid.NewGuid():N}"[..(prefix.Length + 25)];

    private static string? Field(JsonObject form, string key) => form[key]?.ToString();

    private static JsonObject Metadata(JsonObject form)
    {
        var metadata = new JsonObject();
        foreach (var (key, value) in form)
            if (key.StartsWith("metadata[") && key.EndsWith(']'))
                metadata[key["metadata[".Length..^1]] = value?.ToString();
        return metadata;
    }

    private static IResult Ok(JsonObject body) => Results.Text(body.ToJsonString(), "application/json");

    private static IResult Error(int status, string message, string? param, string? code = null) =>
        Results.Text(new JsonObject
        {
            ["error"] = new JsonObject
            {
                ["type"] = "invalid_request_error",
                ["message"] = message,
                ["param"] = param,
                ["code"] = code,
            },
        }.ToJsonString(), "application/json", statusCode: status);

    private static IResult OAuthError(int status, string error, string description) =>
        Results.Text(new JsonObject { ["error"] = error, ["error_description"] = description }.ToJsonString(),
            "application/json", statusCode: status);
}
