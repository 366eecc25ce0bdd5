/*
 * Sends one help-chat turn to the Anthropic Messages API: recent prior messages plus the new user
 * message, under a caller-supplied system prompt. The client is built only when an API key is
 * configured. Without one, every call returns a fixed notice instead of contacting the API.
 * Timeouts and exceptions during the call are turned into user-facing text, so callers get a
 * string back rather than an exception.
 */
using Anthropic.SDK;
using Anthropic.SDK.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.Interfaces;

namespace PowderCoating.Infrastructure.Services;

public class AiHelpService : IAiHelpService
{
    private readonly ILogger<AiHelpService> _logger;
    private readonly AnthropicClient? _client;
    /// <summary>
    /// This counts exchanges, so the history is cut to twice this value, 20 messages.
    /// </summary>
    private const int MaxHistoryTurns = 10; // keep last 10 exchanges
    private const string Model = "claude-sonnet-4-6";

    public AiHelpService(IConfiguration config, ILogger<AiHelpService> logger)
    {
        _logger = logger;
        // A missing or blank key leaves _client null, which SendMessageAsync checks first.
        var apiKey = config["AI:Anthropic:ApiKey"];
        if (!string.IsNullOrWhiteSpace(apiKey))
            _client = new AnthropicClient(apiKey);
    }

    public async Task<string> SendMessageAsync(
        List<AiHelpMessage> conversationHistory,
        string userMessage,
        string systemPrompt)
    {
        if (_client is null)
        {
            _logger.LogWarning("AI Help: Anthropic API key not configured.");
            return "The AI Help Assistant is not configured yet. Please contact your system administrator.";
        }

        // TakeLast keeps only the newest 20 entries, so a 25-message history loses its first 5.
        // Roles are matched case-sensitively: any value other than "user" is sent as an assistant
        // message.
        try
        {
            // Build message list from history (trim to prevent token bloat)
            var messages = conversationHistory
                .TakeLast(MaxHistoryTurns * 2)
                .Select(m => new Message
                {
                    Role = m.Role == "user" ? RoleType.User : RoleType.Assistant,
                    Content = [new TextContent { Text = m.Content }]
                })
                .ToList();

            // Append current user message
            messages.Add(new Message
            {
                Role = RoleType.User,
                Content = [new TextContent { Text = userMessage }]
            });

            var parameters = new MessageParameters
            {
                Model = Model,
                MaxTokens = 1024,
                SystemMessage = systemPrompt,
                Messages = messages
            };

            // The 60-second limit covers only this one API call. When it expires, the
            // OperationCanceledException is handled by the catch below.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            var response = await _client.Messages.GetClaudeMessageAsync(parameters, cts.Token);

            // FirstMessage is tried first, then the first text block in Content, then a fixed
            // retry message.
            return response.FirstMessage?.Text
                    ?? response.Content?.OfType<TextContent>().FirstOrDefault()?.Text
                    ?? "I wasn't able to generate a response. Please try again.";
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("AI Help: Request timed out.");
            return "The request took too long to process. Please try again.";
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AI Help: Error calling Anthropic API.");
            return "I encountered an error processing your request. Please try again in a moment.";
        }
    }
}
