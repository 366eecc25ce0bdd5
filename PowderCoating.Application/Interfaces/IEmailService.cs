namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Sends one email from the platform sender; failures come back as (false, reason).
/// </summary>
public interface IEmailService
{
    Task<(bool Success, string? Error)> SendEmailAsync(
        string toEmail, string toName, string subject, string plainTextBody, string htmlBody,
        byte[]? attachment = null, string? attachmentFileName = null, string? attachmentContentType = null,
        string? replyToEmail = null, string? replyToName = null);
}
