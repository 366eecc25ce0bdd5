/*
 * Sends one message through SendGrid and reports the outcome as a success flag plus error text
 * instead of throwing. Settings are read on each call: without an API key or sender address
 * nothing is sent, and an optional host setting redirects the client. Attachment and reply-to are
 * added only when supplied. A non-success status copies the response body into both the log and
 * the returned error, and any exception becomes (false, its message).
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.Interfaces;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Sends email through SendGrid from the platform sender (SendGrid:FromEmail / SendGrid:FromName).
/// Never throws: every failure comes back as (false, reason).
/// </summary>
public class EmailService : IEmailService
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<EmailService> _logger;

    public EmailService(IConfiguration configuration, ILogger<EmailService> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public async Task<(bool Success, string? Error)> SendEmailAsync(
        string toEmail, string toName, string subject, string plainTextBody, string htmlBody,
        byte[]? attachment = null, string? attachmentFileName = null, string? attachmentContentType = null,
        string? replyToEmail = null, string? replyToName = null)
    {
        var apiKey = _configuration["SendGrid:ApiKey"];
        var fromEmail = _configuration["SendGrid:FromEmail"];

        // A key starting with "your-" is handled the same as no key, so the send is skipped.
        // FromName may be absent, in which case a null display name is passed.
        if (string.IsNullOrWhiteSpace(apiKey) || apiKey.StartsWith("your-") || string.IsNullOrWhiteSpace(fromEmail))
        {
            _logger.LogWarning("SendGrid is not configured. Email to {ToEmail} skipped.", toEmail);
            return (false, "SendGrid not configured");
        }

        try
        {
            var options = new SendGridClientOptions { ApiKey = apiKey };
            var host = _configuration["SendGrid:Host"];
            if (!string.IsNullOrWhiteSpace(host))
                options.Host = host;

            var message = MailHelper.CreateSingleEmail(
                new EmailAddress(fromEmail, _configuration["SendGrid:FromName"]),
                new EmailAddress(toEmail, toName),
                subject, plainTextBody, htmlBody);

            // A null or zero-length array adds no attachment. The bytes go base64-encoded, as
            // SendGrid's mail API requires, under the name "attachment" when no file name is
            // given.
            if (attachment != null && attachment.Length > 0)
                message.AddAttachment(attachmentFileName ?? "attachment", Convert.ToBase64String(attachment), attachmentContentType);

            if (!string.IsNullOrWhiteSpace(replyToEmail))
                message.SetReplyTo(new EmailAddress(replyToEmail, replyToName));

            // A new client is built for every message from the options above, and nothing is kept
            // between calls.
            var response = await new SendGridClient(options).SendEmailAsync(message);
            if (response.IsSuccessStatusCode)
            {
                _logger.LogInformation("Email sent to {ToEmail}: {Subject}", toEmail, subject);
                return (true, null);
            }

            var body = await response.Body.ReadAsStringAsync();
            _logger.LogWarning("SendGrid refused email to {ToEmail}: {Status} {Body}", toEmail, (int)response.StatusCode, body);
            return (false, $"SendGrid returned {(int)response.StatusCode}: {body}");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception sending email to {ToEmail}", toEmail);
            return (false, ex.Message);
        }
    }
}
