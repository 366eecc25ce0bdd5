// Stands in for the Anthropic.SDK package (not served here): a small client that talks to the
// Anthropic Messages API at the configured base URL (AnthropicClient.DefaultBaseUrl).
using Anthropic.SDK.Messaging;

namespace Anthropic.SDK;

/// <summary>
/// The API key sent as the x-api-key header. A plain string converts to it implicitly.
/// </summary>
public class APIAuthentication
{
    public APIAuthentication(string apiKey)
    {
        ApiKey = apiKey;
    }

    internal string ApiKey { get; }

    public static implicit operator APIAuthentication(string apiKey) => new(apiKey);
}

/// <summary>
/// Entry point for the Messages API. Requests go to {DefaultBaseUrl}/v1/messages.
/// </summary>
public class AnthropicClient
{
    /// <summary>
    /// Base URL of the Messages API, read on every request. The program's start sets it from
    /// the setting AI:Anthropic:BaseUrl.
    /// </summary>
    public static string DefaultBaseUrl { get; set; } = "https://api.anthropic.com";

    public AnthropicClient(APIAuthentication apiKeys)
    {
        Auth = apiKeys;
        Messages = new MessagesEndpoint(this);
    }

    internal APIAuthentication Auth { get; }

    public MessagesEndpoint Messages { get; }
}
