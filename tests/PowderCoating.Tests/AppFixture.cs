/*
 * Hosts the program once for every test in the collection, on a private shared-cache in-memory
 * SQLite database and alongside a loopback HTTP server that the program's remote-API settings
 * point at. The constructor opens a connection that keeps the database alive, starts the loopback
 * server, and then builds the host, which calls ConfigureWebHost to inject the connection string
 * and server URL. Tests then use RequestScope to resolve services as a signed-in user, RawContext
 * to arrange or check rows directly, and StandInSentAsync to query the loopback server.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Tests;

/// <summary>
/// Starts the program once for all tests: an in-memory SQLite stand-in database (kept alive by
/// one open connection) and the stand-in server for the remote APIs on a free loopback port.
/// </summary>
public sealed class AppFixture : WebApplicationFactory<Program>
{
    /// <summary>
    /// Default user for RequestScope; the startup seeding must create this account, or RequestScope
    /// throws.
    /// </summary>
    public const string DemoUserEmail = "demo@shop.example";

    /// <summary>
    /// The GUID gives each fixture its own named in-memory database. Because the cache is shared,
    /// every connection using this string sees the same data.
    /// </summary>
    private readonly string _connectionString = $"Data Source=tests-{Guid.NewGuid():N};Mode=Memory;Cache=Shared";
    private readonly SqliteConnection _keepAlive;
    private readonly WebApplication _standIns;

    public string StandInUrl { get; }
    public HttpClient StandIn { get; }

    public AppFixture()
    {
        _keepAlive = new SqliteConnection(_connectionString);
        // A shared in-memory SQLite database is discarded when its last connection closes, so this
        // connection stays open until Dispose.
        _keepAlive.Open();
        // Port 0 lets the OS choose a free port, and the bound address is then read back from
        // Urls.
        _standIns = ServiceStandIns.StandInServer.StartAsync("http://127.0.0.1:0").GetAwaiter().GetResult();
        StandInUrl = _standIns.Urls.First();
        StandIn = new HttpClient { BaseAddress = new Uri(StandInUrl) };
        // Reading Services builds the host, which runs ConfigureWebHost. StandInUrl and
        // _connectionString must already be set at this point, or the settings would hold null.
        _ = Services; // start the program (schema and startup seeding)
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Test");
        var settings = new Dictionary<string, string>
        {
            ["Database:Provider"] = "SqliteStandIn",
            ["ConnectionStrings:DefaultConnection"] = _connectionString,
            ["AI:Anthropic:ApiKey"] = "test-anthropic-key",
            ["AI:Anthropic:BaseUrl"] = StandInUrl,
            ["Stripe:SecretKey"] = "sk_test_fixture",
            ["Stripe:WebhookSecret"] = "whsec_fixture",
            ["Stripe:ApiBase"] = StandInUrl,
            ["Stripe:ConnectBase"] = StandInUrl,
            ["Stripe:Prices:Pro"] = "price_fixture_pro",
            ["Stripe:Connect:SecretKey"] = "sk_test_fixture_connect",
            ["Stripe:Connect:ConnectClientId"] = "ca_fixture",
            ["Twilio:AccountSid"] = "ACfixture",
            ["Twilio:AuthToken"] = "fixture-token",
            ["Twilio:FromNumber"] = "+15550100100",
            ["Twilio:ApiBase"] = StandInUrl,
            ["SendGrid:ApiKey"] = "SG.fixture",
            ["SendGrid:FromEmail"] = "noreply@shop.example",
            ["SendGrid:FromName"] = "Powder Coating",
            ["SendGrid:Host"] = StandInUrl,
            ["SeedData:SuperAdminPassword"] = "Fixture-Super-1",
            ["SeedData:CompanyAdminPassword"] = "Fixture-Admin-1",
            ["SeedData:ManagerPassword"] = "Fixture-Manager-1",
        };
        // Settings applied here override the program's own configuration sources for keys with the
        // same name.
        foreach (var (key, value) in settings)
            builder.UseSetting(key, value);
    }

    /// <summary>
    /// A DI scope that acts as a request of the given user: HttpContext.User comes from the
    /// program's own claims factory. Null signs in nobody. Synchronous on purpose: the accessor
    /// keeps the HttpContext in an AsyncLocal, which an async method would not hand back.
    /// </summary>
    public AsyncServiceScope RequestScope(string? email = DemoUserEmail, int? impersonatingCompanyId = null)
    {
        var scope = Services.CreateAsyncScope();
        var httpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        // The session feature must be set before the next line, because DefaultHttpContext.Session
        // throws when no ISessionFeature is present.
        httpContext.Features.Set<Microsoft.AspNetCore.Http.Features.ISessionFeature>(
            new Microsoft.AspNetCore.Http.Features.DefaultSessionFeature { Session = new TestSession() });
        if (impersonatingCompanyId.HasValue)
            httpContext.Session.SetInt32("ImpersonatingCompanyId", impersonatingCompanyId.Value);
        // The HttpContext is attached to the accessor before any user lookup, so services resolved
        // from this scope see this context.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;
        if (email != null)
        {
            var userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
            // An unknown email throws, with the email itself as the message.
            var user = userManager.FindByEmailAsync(email).GetAwaiter().GetResult()
                ?? throw new InvalidOperationException(email);
            var factory = scope.ServiceProvider.GetRequiredService<IUserClaimsPrincipalFactory<ApplicationUser>>();
            httpContext.User = factory.CreateAsync(user).GetAwaiter().GetResult();
        }
        // The caller owns the scope and must dispose it.
        return scope;
    }

    /// <summary>A context that sees every company (no request user), for arranging and checking rows.</summary>
    public ApplicationDbContext RawContext()
    {
        var options = new DbContextOptionsBuilder<ApplicationDbContext>();
        // This builds the options directly rather than through DI. With the same connection
        // string, it reaches the host's database while _keepAlive remains open.
        SqlServerStandIn.SqlServerStandInExtensions.UseSqlServerStandIn(options, _connectionString);
        return new ApplicationDbContext(options.Options);
    }

    /// <summary>
    /// Returns the loopback server's /standin/sent response as raw JSON, without mapping it to a
    /// type.
    /// </summary>
    public async Task<JsonElement> StandInSentAsync() =>
        await StandIn.GetFromJsonAsync<JsonElement>("/standin/sent");

    protected override void Dispose(bool disposing)
    {
        // The host is disposed first and the loopback server stopped next. Closing _keepAlive last
        // drops the in-memory database only once nothing else uses it.
        base.Dispose(disposing);
        if (disposing)
        {
            _standIns.StopAsync().GetAwaiter().GetResult();
            _keepAlive.Dispose();
        }
    }

    /// <summary>In-memory session for a test request.</summary>
    private sealed class TestSession : ISession
    {
        /// <summary>
        /// Values live only in this instance, so CommitAsync and LoadAsync have nothing to do.
        /// </summary>
        private readonly Dictionary<string, byte[]> _values = new();
        public bool IsAvailable => true;
        public string Id { get; } = Guid.NewGuid().ToString();
        public IEnumerable<string> Keys => _values.Keys;
        public void Clear() => _values.Clear();
        public Task CommitAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task LoadAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public void Remove(string key) => _values.Remove(key);
        public void Set(string key, byte[] value) => _values[key] = value;
        /// <summary>
        /// A missing key returns false, and value is then null despite the non-nullable signature.
        /// </summary>
        public bool TryGetValue(string key, out byte[] value) => _values.TryGetValue(key, out value!);
    }
}

/// <summary>
/// xUnit creates a single AppFixture for all test classes marked with this collection name and
/// disposes it after they finish. Those classes do not run in parallel with each other.
/// </summary>
[CollectionDefinition(Name)]
public sealed class AppCollection : ICollectionFixture<AppFixture>
{
    public const string Name = "app";
}
