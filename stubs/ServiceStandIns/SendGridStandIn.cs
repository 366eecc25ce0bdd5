// Stands in for the SendGrid v3 mail send API (POST /v3/mail/send), as the SendGrid package's
// SendGridClient.SendEmailAsync calls it. POST /standin/sendgrid/fail makes it refuse.
namespace ServiceStandIns;

public static class SendGridStandIn
{
    public static void MapSendGrid(this WebApplication app)
    {
        app.MapPost("/v3/mail/send", (HttpContext context, StandInState state) =>
        {
            if (!context.Request.Headers.Authorization.ToString().StartsWith("Bearer "))
                return Error(401, "authorization required");
            if (state.SendGridFailStatus != 0)
                return Error(state.SendGridFailStatus, "The stand-in was told to refuse this send.");
            if (StandInServer.BodyOf(context) is not System.Text.Json.Nodes.JsonObject)
                return Error(400, "Bad Request");
            return Results.StatusCode(StatusCodes.Status202Accepted);
        });

        // ?status=NNN (default 500) makes every later send answer that status; ?status=0 sends again.
        app.MapPost("/standin/sendgrid/fail", (StandInState state, int? status) =>
        {
            state.SendGridFailStatus = status ?? 500;
            return Results.NoContent();
        });
    }

    private static IResult Error(int status, string message) =>
        Results.Json(new { errors = new[] { new { message, field = (string?)null, help = (string?)null } } }, statusCode: status);
}
