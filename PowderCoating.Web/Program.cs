/*
 * Configures and starts the web host. It registers the database context with its audit
 * interceptor, Identity and the scoped application services, then redirects the Anthropic, Stripe
 * and Twilio clients to other hosts when settings ask for it. Before serving, it creates the
 * schema if the database is absent and seeds it. It then adds session, authentication and
 * authorization and maps the Stripe webhook. The public partial Program lets a test host use this
 * entry point.
 */
using Anthropic.SDK;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Interfaces;
using PowderCoating.Infrastructure.Data;
using PowderCoating.Infrastructure.Repositories;
using PowderCoating.Infrastructure.Services;
using SqlServerStandIn;
using Stripe;
using Twilio;
using Twilio.Clients;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;

builder.Services.AddHttpContextAccessor();
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();
builder.Services.AddAuthorization();

// The database: SQL Server, or the SQLite stand-in where SQL Server cannot run.
builder.Services.AddScoped<AuditInterceptor>();
// This overload resolves AuditInterceptor from the context's own scope, which is why the
// interceptor is registered scoped just above. A missing connection string becomes empty. Only the
// exact Database:Provider value SqliteStandIn selects UseSqlServerStandIn; any other value selects
// SQL Server.
builder.Services.AddDbContext<ApplicationDbContext>((services, options) =>
{
    var connectionString = configuration.GetConnectionString("DefaultConnection") ?? string.Empty;
    if (configuration["Database:Provider"] == "SqliteStandIn")
        options.UseSqlServerStandIn(connectionString);
    else
        options.UseSqlServer(connectionString);
    options.AddInterceptors(services.GetRequiredService<AuditInterceptor>());
});

builder.Services.AddIdentity<ApplicationUser, IdentityRole>()
    .AddEntityFrameworkStores<ApplicationDbContext>()
    .AddClaimsPrincipalFactory<ApplicationUserClaimsPrincipalFactory>()
    .AddDefaultTokenProviders();

builder.Services.AddScoped<ITenantContext, TenantContext>();
builder.Services.AddScoped<IUnitOfWork, UnitOfWork>();
builder.Services.AddScoped<ISubscriptionService, PowderCoating.Infrastructure.Services.SubscriptionService>();
builder.Services.AddScoped<IAccountBalanceService, AccountBalanceService>();
builder.Services.AddScoped<ILedgerService, LedgerService>();
builder.Services.AddScoped<IAccountingAiService, AccountingAiService>();
builder.Services.AddScoped<IAdminNotificationService, AdminNotificationService>();
builder.Services.AddScoped<IAiHelpService, AiHelpService>();
builder.Services.AddScoped<IAiQuoteService, AiQuoteService>();
builder.Services.AddScoped<IAiSchedulingService, AiSchedulingService>();
builder.Services.AddScoped<ICsvImportService, CsvImportService>();
builder.Services.AddScoped<IEmailService, EmailService>();
builder.Services.AddScoped<IInAppNotificationService, InAppNotificationService>();
builder.Services.AddScoped<INotificationService, NotificationService>();
builder.Services.AddScoped<IPlatformSettingsService, PlatformSettingsService>();
builder.Services.AddScoped<IPowderInsightsService, PowderInsightsService>();
builder.Services.AddScoped<ISeedDataService, SeedDataService>();
builder.Services.AddScoped<ISmsService, SmsService>();
builder.Services.AddScoped<IStripeConnectService, StripeConnectService>();
builder.Services.AddScoped<IStripeService, StripeService>();

// Outside clients: each goes to its real host unless a setting points it elsewhere.
var anthropicBaseUrl = configuration["AI:Anthropic:BaseUrl"];
// DefaultBaseUrl is static, so the override reaches every Anthropic client the process creates. A
// blank setting keeps the library default.
if (!string.IsNullOrWhiteSpace(anthropicBaseUrl))
    AnthropicClient.DefaultBaseUrl = anthropicBaseUrl;

var stripeKey = configuration["Stripe:SecretKey"] ?? string.Empty;
StripeConfiguration.ApiKey = stripeKey;
var stripeApiBase = configuration["Stripe:ApiBase"];
var stripeConnectBase = configuration["Stripe:ConnectBase"];
// The key is set globally even when empty. A custom client is built only when there is a key and
// at least one base setting. A null base leaves that part on Stripe.net's default: with only
// ApiBase set, Connect OAuth still goes to Stripe's own host.
if (stripeKey.Length > 0 && (!string.IsNullOrWhiteSpace(stripeApiBase) || !string.IsNullOrWhiteSpace(stripeConnectBase)))
{
    StripeConfiguration.StripeClient = new StripeClient(stripeKey,
        apiBase: string.IsNullOrWhiteSpace(stripeApiBase) ? null : stripeApiBase,
        connectBase: string.IsNullOrWhiteSpace(stripeConnectBase) ? null : stripeConnectBase);
}

var twilioSid = configuration["Twilio:AccountSid"];
var twilioToken = configuration["Twilio:AuthToken"];
var twilioApiBase = configuration["Twilio:ApiBase"];
if (!string.IsNullOrWhiteSpace(twilioSid) && !string.IsNullOrWhiteSpace(twilioToken) && !string.IsNullOrWhiteSpace(twilioApiBase))
{
    // Init first with the same values SmsService passes, so its own Init keeps this client.
    TwilioClient.Init(twilioSid, twilioToken);
    // RedirectHandler rewrites only requests for api.twilio.com, so the rest client keeps building
    // Twilio's own URLs and the handler swaps their scheme, host and port.
    TwilioClient.SetRestClient(new TwilioRestClient(twilioSid, twilioToken,
        httpClient: new Twilio.Http.SystemNetHttpClient(new HttpClient(new RedirectHandler("api.twilio.com", twilioApiBase)))));
}

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
    // EnsureCreatedAsync creates the schema only when the database does not exist and applies no
    // migrations. A scope is opened because the context and managers are scoped and no request
    // exists yet.
    await context.Database.EnsureCreatedAsync();
    var userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
    var roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
    await SeedData.InitializeAsync(scope.ServiceProvider, userManager, roleManager);
}

app.UseSession();
app.UseAuthentication();
app.UseAuthorization();

app.MapPost("/api/stripe/webhook", async (HttpRequest request, IStripeService stripeService) =>
{
    // The raw body text and the Stripe-Signature header, which is empty when absent, go to the
    // service unparsed. A StripeException gives 400, while any other exception escapes this
    // handler.
    var json = await new StreamReader(request.Body).ReadToEndAsync();
    try
    {
        await stripeService.HandleWebhookAsync(json, request.Headers["Stripe-Signature"].ToString());
        return Results.Ok();
    }
    catch (StripeException)
    {
        return Results.BadRequest();
    }
});

app.Run();

/// <summary>
/// Sends requests for one host to another base address (a stand-in server set by a setting).
/// </summary>
internal sealed class RedirectHandler(string host, string baseUrl) : DelegatingHandler(new HttpClientHandler())
{
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (request.RequestUri != null && request.RequestUri.Host == host)
        {
            var target = new Uri(baseUrl);
            // Only scheme, host and port are taken from baseUrl. The request's own path and query
            // stay, and any path inside baseUrl is dropped. baseUrl is parsed on each matching
            // request, so a malformed setting throws only at send time.
            request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
        }
        return base.SendAsync(request, cancellationToken);
    }
}

public partial class Program { }
