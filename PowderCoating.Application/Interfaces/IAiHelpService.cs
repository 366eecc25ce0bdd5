namespace PowderCoating.Application.Interfaces;

/// <summary>
/// The in-app AI help assistant.
/// </summary>
public interface IAiHelpService
{
    Task<string> SendMessageAsync(
        List<AiHelpMessage> conversationHistory,
        string userMessage,
        string systemPrompt);
}

/// <summary>
/// One earlier turn of a help conversation; Role is "user" or "assistant".
/// </summary>
public class AiHelpMessage
{
    public string Role { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
}
