// Stands in for the Anthropic Messages API (POST /v1/messages): a plain stand-in for the model. It answers
// with the text last set through POST /standin/anthropic/reply (the request body, taken verbatim as plain
// text; an empty body clears it), else a short fixed text, in the real reply shape.
using System.Text.Json.Nodes;

namespace ServiceStandIns;

public static class AnthropicStandIn
{
    public const string FixedReply = "This is the stand-in model's reply.";

    public static void MapAnthropic(this WebApplication app)
    {
        app.MapPost("/v1/messages", (HttpContext context, StandInState state) =>
        {
            if (string.IsNullOrEmpty(context.Request.Headers["x-api-key"].ToString()))
                return Error(401, "authentication_error", "x-api-key header is required");
            if (StandInServer.BodyOf(context) is not JsonObject request
                || request["model"] is null || request["max_tokens"] is null || request["messages"] is not JsonArray)
                return Error(400, "invalid_request_error", "model, max_tokens and messages are required");

            var text = state.AnthropicReply ?? FixedReply;
            return Results.Json(new
            {
                id = "msg_" + Guid.NewGuid().ToString("N")[..24],
                type = "message",
                role = "assistant",
                model = request["model"]!.ToString(),
                content = new[] { new { type = "text", text } },
                stop_reason = "end_turn",
                stop_sequence = (string?)null,
                usage = new { input_tokens = Math.Max(1, request.ToJsonString().Length / 4), output_tokens = Math.Max(1, text.Length / 4) },
            });
        });

        app.MapPost("/standin/anthropic/reply", async (HttpContext context, StandInState state) =>
        {
            using var reader = new StreamReader(context.Request.Body);
            var text = await reader.ReadToEndAsync();
            state.AnthropicReply = text.Length > 0 ? text : null;
            return Results.NoContent();
        });
    }

    private static IResult Error(int status, string type, string message) =>
        Results.Json(new { type = "error", error = new { type, message } }, statusCode: status);
}
