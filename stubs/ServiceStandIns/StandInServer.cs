// Stands in for the remote APIs the back end calls (SendGrid, Stripe API and Connect, Twilio, Anthropic):
// builds the server, records every request it receives, and serves the /standin/* control calls.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

namespace ServiceStandIns;

/// <summary>
/// Builds and starts the stand-in server. A test starts it in-process with
/// <see cref="StartAsync"/> on a free loopback port and reads the bound address from <c>app.Urls</c>.
/// </summary>
public static class StandInServer
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);
        builder.Services.AddSingleton<StandInState>();

        var app = builder.Build();
        app.Use(RecordAsync);

        app.MapGet("/standin/sent", (StandInState state, string? service) => state.Sent(service));
        app.MapPost("/standin/reset", (StandInState state) =>
        {
            state.Reset();
            return Results.NoContent();
        });

        app.MapSendGrid();
        app.MapStripe();
        app.MapTwilio();
        app.MapAnthropic();
        return app;
    }

    /// <summary>Builds the server on <paramref name="url"/> (port 0 picks a free one) and starts it.</summary>
    public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0")
    {
        var app = Build(["--urls", url]);
        await app.StartAsync();
        return app;
    }

    /// <summary>The received body, parsed by <see cref="RecordAsync"/>: a form as an object of fields, JSON as sent.</summary>
    public static JsonNode? BodyOf(HttpContext context) => context.Items["standin.body"] as JsonNode;

    public static JsonObject FormOf(HttpContext context) => BodyOf(context) as JsonObject ?? [];

    private static async Task RecordAsync(HttpContext context, RequestDelegate next)
    {
        var path = context.Request.Path.Value ?? "";
        if (path.StartsWith("/standin/"))
        {
            await next(context);
            return;
        }

        using var reader = new StreamReader(context.Request.Body);
        var text = await reader.ReadToEndAsync();
        var body = ParseBody(text, context.Request.ContentType);
        context.Items["standin.body"] = body;

        await next(context);

        JsonObject? query = null;
        if (context.Request.Query.Count > 0)
        {
            query = [];
            foreach (var (key, value) in context.Request.Query)
                query[key] = value.ToString();
        }
        var account = context.Request.Headers["Stripe-Account"].ToString();
        context.RequestServices.GetRequiredService<StandInState>().Record(new SentRequest(
            DateTime.UtcNow, ServiceOf(path), context.Request.Method, path, query, body?.DeepClone(),
            account.Length > 0 ? account : null, context.Response.StatusCode));
    }

    private static JsonNode? ParseBody(string text, string? contentType)
    {
        if (text.Length == 0) return null;
        if (contentType?.StartsWith("application/x-www-form-urlencoded") == true)
        {
            var form = new JsonObject();
            foreach (var (key, value) in QueryHelpers.ParseQuery(text))
                form[key] = value.ToString();
            return form;
        }
        try
        {
            return JsonNode.Parse(text);
        }
        catch (System.Text.Json.JsonException)
        {
            return JsonValue.Create(text);
        }
    }

    private static string ServiceOf(string path) => path switch
    {
        _ when path.StartsWith("/v3/") => "sendgrid",
        "/v1/messages" => "anthropic",
        _ when path.StartsWith("/2010-04-01/") => "twilio",
        _ when path.StartsWith("/v1/") || path.StartsWith("/oauth/") => "stripe",
        _ => "unknown",
    };
}

/// <summary>One request the stand-ins received: service, method, path, query, body (form fields or JSON), Stripe-Account header and the status answered.</summary>
public sealed record SentRequest(
    DateTime ReceivedAt, string Service, string Method, string Path, JsonObject? Query, JsonNode? Body, string? StripeAccount, int Status);

/// <summary>All state of the stand-ins, in memory. Guarded by locking on this object.</summary>
public sealed class StandInState
{
    private readonly List<SentRequest> _sent = [];

    public int SendGridFailStatus { get; set; }
    public string? AnthropicReply { get; set; }
    public StripeData Stripe { get; private set; } = new();

    public void Record(SentRequest request)
    {
        lock (this) _sent.Add(request);
    }

    public List<SentRequest> Sent(string? service)
    {
        lock (this) return _sent.Where(s => service is null || s.Service == service).ToList();
    }

    public void Reset()
    {
        lock (this)
        {
            _sent.Clear();
            SendGridFailStatus = 0;
            AnthropicReply = null;
            Stripe = new StripeData();
        }
    }
}
