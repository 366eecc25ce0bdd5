// Stands in for the Twilio REST API's message create (POST /2010-04-01/Accounts/{sid}/Messages.json),
// as Twilio's MessageResource.CreateAsync sends it: Basic auth sid:token, form fields To, From, Body.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public static class TwilioStandIn
{
    public static void MapTwilio(this WebApplication app)
    {
        app.MapPost("/2010-04-01/Accounts/{accountSid}/Messages.json", (HttpContext context, string accountSid) =>
        {
            // Only the user part of the Basic credentials is compared with the account SID, and
            // the token is never checked. Twilio rejects a wrong token with 401.
            if (BasicUser(context.Request.Headers.Authorization.ToString()) != accountSid)
                return Error(401, 20003, "Authenticate");

            var form = StandInServer.FormOf(context);
            var to = form["To"]?.ToString();
            var from = form["From"]?.ToString();
            var body = form["Body"]?.ToString();
            if (string.IsNullOrEmpty(to)) return Error(400, 21604, "A 'To' phone number is required.");
            if (string.IsNullOrEmpty(from)) return Error(400, 21603, "A 'From' phone number is required.");
            if (string.IsNullOrEmpty(body)) return Error(400, 21602, "Message body is required.");
            if (!Regex.IsMatch(to, @"^\+[1-9]\d{7,14}$")) return Error(400, 21211, $"Invalid 'To' Phone Number: {to}");

            var sid = "SM" + Guid.NewGuid().ToString("N");
            var now = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss '+0000'", CultureInfo.InvariantCulture);
            return Results.Json(new Dictionary<string, object?>
            {
                ["sid"] = sid,
                ["account_sid"] = accountSid,
                ["to"] = to,
                ["from"] = from,
                ["body"] = body,
                ["status"] = "queued",
                ["direction"] = "outbound-api",
                ["num_segments"] = "1",
                ["num_media"] = "0",
                ["api_version"] = "2010-04-01",
                ["date_created"] = now,
                ["date_updated"] = now,
                ["date_sent"] = null,
                ["error_code"] = null,
                ["error_message"] = null,
                ["uri"] = $"/2010-04-01/Accounts/{accountSid}/Messages/{sid}.json",
            }, statusCode: StatusCodes.Status201Created);
        });
    }

    private static string? BasicUser(string authorization)
    {
        if (!authorization.StartsWith("Basic ")) return null;
        try
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization["Basic ".Length..]));
            var colon = pair.IndexOf(':');
            return colon > 0 && colon < pair.Length - 1 ? pair[..colon] : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    private static IResult Error(int status, int code, string message) =>
        Results.Json(new { code, message, more_info = $"https://www.twilio.com/docs/errors/{code}", status }, statusCode: status);
}
