// Stands in for the Anthropic.SDK package (not served here): the message types and the call that
// posts them to the Anthropic Messages API at the configured base URL (AnthropicClient.DefaultBaseUrl).
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Anthropic.SDK.Messaging;

/// <summary>
/// Sends a MessageParameters as POST {base}/v1/messages and reads the reply's content blocks.
/// </summary>
public class MessagesEndpoint
{
    private static readonly HttpClient _http = new();
    private readonly AnthropicClient _client;

    internal MessagesEndpoint(AnthropicClient client)
    {
        _client = client;
    }

    /// <summary>
    /// A non-success status throws HttpRequestException carrying the status and the reply body;
    /// a cancelled token surfaces as OperationCanceledException.
    /// </summary>
    public async Task<MessageResponse> GetClaudeMessageAsync(MessageParameters parameters, CancellationToken ctx = default)
    {
        var body = new JsonObject
        {
            ["model"] = parameters.Model,
            ["max_tokens"] = parameters.MaxTokens
        };
        if (parameters.SystemMessage is not null)
            body["system"] = parameters.SystemMessage;
        body["messages"] = new JsonArray(parameters.Messages.Select(m => (JsonNode)new JsonObject
        {
            ["role"] = m.Role == RoleType.User ? "user" : "assistant",
            ["content"] = new JsonArray(m.Content.Select(ToJson).ToArray())
        }).ToArray());

        using var request = new HttpRequestMessage(HttpMethod.Post, AnthropicClient.DefaultBaseUrl.TrimEnd('/') + "/v1/messages");
        request.Headers.Add("x-api-key", _client.Auth.ApiKey);
        request.Headers.Add("anthropic-version", "2023-06-01");
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");

        using var response = await _http.SendAsync(request, ctx);
        var text = await response.Content.ReadAsStringAsync(ctx);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Anthropic API returned {(int)response.StatusCode} {response.StatusCode}: {text}", null, response.StatusCode);

        using var doc = JsonDocument.Parse(text);
        var content = new List<ContentBase>();
        foreach (var block in doc.RootElement.GetProperty("content").EnumerateArray())
        {
            if (block.TryGetProperty("type", out var type) && type.GetString() == "text")
                content.Add(new TextContent { Text = block.GetProperty("text").GetString() ?? "" });
        }
        return new MessageResponse { Content = content };
    }

    private static JsonNode ToJson(ContentBase block) => block switch
    {
        TextContent t => new JsonObject { ["type"] = "text", ["text"] = t.Text },
        ImageContent i => new JsonObject
        {
            ["type"] = "image",
            ["source"] = new JsonObject
            {
                ["type"] = "base64",
                ["media_type"] = i.Source.MediaType,
                ["data"] = i.Source.Data
            }
        },
        _ => throw new NotSupportedException($"Content block {block.GetType().Name} is not supported.")
    };
}

/// <summary>
/// One Messages API request: model, token limit, optional system prompt and the conversation.
/// </summary>
public class MessageParameters
{
    public string Model { get; set; } = "";
    public int MaxTokens { get; set; }
    public string? SystemMessage { get; set; }
    public List<Message> Messages { get; set; } = new();
}

/// <summary>
/// One conversation turn.
/// </summary>
public class Message
{
    public RoleType Role { get; set; }
    public List<ContentBase> Content { get; set; } = new();
}

public enum RoleType
{
    User,
    Assistant
}

/// <summary>
/// A content block of a message or a reply.
/// </summary>
public abstract class ContentBase
{
}

public class TextContent : ContentBase
{
    public string Text { get; set; } = "";
}

public class ImageContent : ContentBase
{
    public ImageSource Source { get; set; } = new();
}

/// <summary>
/// A base64 image; sent as source type "base64".
/// </summary>
public class ImageSource
{
    public string MediaType { get; set; } = "";
    public string Data { get; set; } = "";
}

/// <summary>
/// The reply's text blocks, in order. FirstMessage is the first of them, or null when there is none.
/// </summary>
public class MessageResponse
{
    public List<ContentBase> Content { get; set; } = new();
    public TextContent? FirstMessage => Content.OfType<TextContent>().FirstOrDefault();
}
