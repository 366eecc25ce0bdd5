/*
 * Each of the four public notify methods follows the same path: it asks GetAdminEmailsAsync for
 * recipients and returns without sending when that yields null, then builds a subject, an HTML
 * body and a plain-text body, and hands all three to SendAsync. Inside the HTML body,
 * caller-supplied text is passed through Encode. The plain body and the subject carry the raw
 * strings. No state is kept between calls beyond the injected services, so the methods can be
 * called in any order.
 */
using System.Net;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.Interfaces;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Sends internal notification emails to the platform admin team.
/// The recipient address is stored in PlatformSettings under key <c>AdminNotificationEmail</c>.
/// Individual send failures are logged as warnings and do not stop the remaining sends.
/// </summary>
public class AdminNotificationService : IAdminNotificationService
{
    private readonly IEmailService _emailService;
    private readonly IPlatformSettingsService _platformSettings;
    private readonly ILogger<AdminNotificationService> _logger;

    public AdminNotificationService(
        IEmailService emailService,
        IPlatformSettingsService platformSettings,
        ILogger<AdminNotificationService> logger)
    {
        _emailService = emailService;
        _platformSettings = platformSettings;
        _logger = logger;
    }

    public async Task NotifyNewCompanyRegisteredAsync(
        int companyId, string companyName, string planName,
        string contactName, string contactEmail)
    {
        // A null list means the setting is blank or holds no entry containing '@'. Returning here
        // means neither body is built.
        var adminEmails = await GetAdminEmailsAsync();
        if (adminEmails is null) return;

        // The subject is not HTML, so companyName goes in unencoded. Only the HTML body below uses
        // Encode.
        var subject   = $"[New Signup] {companyName}";
        // companyId is an int and needs no encoding. DateTime.UtcNow is read once here and again
        // for the plain body, so the two timestamps can differ if a minute boundary passes between
        // the reads. In the MM/dd/yyyy h:mm tt format, the '/' separator and the tt AM/PM marker
        // come from the current culture.
        var htmlBody  =
            $"<h2>New Company Registered</h2>\n" +
            $"<table cellpadding=\"6\" style=\"border-collapse:collapse;\">\n" +
            $"    <tr><td><strong>Company:</strong></td><td>{Encode(companyName)} (ID: {companyId})</td></tr>\n" +
            $"    <tr><td><strong>Plan:</strong></td><td>{Encode(planName)}</td></tr>\n" +
            $"    <tr><td><strong>Contact Name:</strong></td><td>{Encode(contactName)}</td></tr>\n" +
            $"    <tr><td><strong>Contact Email:</strong></td><td>{Encode(contactEmail)}</td></tr>\n" +
            $"    <tr><td><strong>Registered:</strong></td><td>{DateTime.UtcNow:MM/dd/yyyy h:mm tt} UTC</td></tr>\n" +
            $"</table>";
        // The contact line puts the address in angle brackets after the name. Nothing is escaped
        // because this body is sent as plain text.
        var plainBody =
            $"New Company Registered\n\n" +
            $"Company: {companyName} (ID: {companyId})\n" +
            $"Plan: {planName}\n" +
            $"Contact: {contactName} <{contactEmail}>\n" +
            $"Registered: {DateTime.UtcNow:MM/dd/yyyy h:mm tt} UTC";

        await SendAsync(adminEmails, subject, plainBody, htmlBody);
    }

    public async Task NotifyBugReportSubmittedAsync(
        int bugReportId, string title, string description,
        string priority, string submittedByName, string companyName)
    {
        var adminEmails = await GetAdminEmailsAsync();
        if (adminEmails is null) return;

        var subject  = $"[Bug Report] {title}";
        // The description is placed in a paragraph styled white-space:pre-wrap. The line breaks it
        // contains therefore still show once HtmlEncode has turned its special characters into
        // entities.
        var htmlBody =
            $"<h2>New Bug Report Submitted</h2>\n" +
            $"<table cellpadding=\"6\" style=\"border-collapse:collapse;\">\n" +
            $"    <tr><td><strong>Report #:</strong></td><td>{bugReportId}</td></tr>\n" +
            $"    <tr><td><strong>Title:</strong></td><td>{Encode(title)}</td></tr>\n" +
            $"    <tr><td><strong>Priority:</strong></td><td>{Encode(priority)}</td></tr>\n" +
            $"    <tr><td><strong>Submitted By:</strong></td><td>{Encode(submittedByName)}</td></tr>\n" +
            $"    <tr><td><strong>Company:</strong></td><td>{Encode(companyName)}</td></tr>\n" +
            $"    <tr><td><strong>Submitted:</strong></td><td>{DateTime.UtcNow:MM/dd/yyyy h:mm tt} UTC</td></tr>\n" +
            $"</table>\n" +
            $"<h3>Description</h3>\n" +
            $"<p style=\"white-space:pre-wrap;\">{Encode(description)}</p>";
        // The plain body puts the multi-line description last, after a blank line, so the fixed
        // fields above it stay together.
        var plainBody =
            $"New Bug Report #{bugReportId}\n\n" +
            $"Title: {title}\n" +
            $"Priority: {priority}\n" +
            $"Submitted By: {submittedByName}\n" +
            $"Company: {companyName}\n" +
            $"Submitted: {DateTime.UtcNow:MM/dd/yyyy h:mm tt} UTC\n\n" +
            $"Description:\n{description}";

        await SendAsync(adminEmails, subject, plainBody, htmlBody);
    }

    public async Task NotifyCompanyExpiredAsync(
        int companyId, string companyName, string contactEmail, DateTime expiredOn)
    {
        var adminEmails = await GetAdminEmailsAsync();
        if (adminEmails is null) return;

        var subject  = $"[Subscription Expired] {companyName}";
        // expiredOn is printed as given, with no UTC conversion or suffix, using a full month name
        // and a day without a leading zero.
        var htmlBody =
            $"<h2>Company Subscription Expired</h2>\n" +
            $"<table cellpadding=\"6\" style=\"border-collapse:collapse;\">\n" +
            $"    <tr><td><strong>Company:</strong></td><td>{Encode(companyName)} (ID: {companyId})</td></tr>\n" +
            $"    <tr><td><strong>Contact Email:</strong></td><td>{Encode(contactEmail)}</td></tr>\n" +
            $"    <tr><td><strong>Expired On:</strong></td><td>{expiredOn:MMMM d, yyyy}</td></tr>\n" +
            $"</table>\n" +
            $"<p>This company has been deactivated and is no longer able to log in.</p>";
        var plainBody =
            $"Company Subscription Expired\n\n" +
            $"Company: {companyName} (ID: {companyId})\n" +
            $"Contact Email: {contactEmail}\n" +
            $"Expired On: {expiredOn:MMMM d, yyyy}\n\n" +
            $"This company has been deactivated.";

        await SendAsync(adminEmails, subject, plainBody, htmlBody);
    }

    public async Task NotifyCompanyGracePeriodAsync(
        int companyId, string companyName, string contactEmail, DateTime gracePeriodEndsOn)
    {
        var adminEmails = await GetAdminEmailsAsync();
        if (adminEmails is null) return;

        var subject  = $"[Grace Period Started] {companyName}";
        // gracePeriodEndsOn is formatted like expiredOn above: as given, with a full month name
        // and no time part.
        var htmlBody =
            $"<h2>Company Entered Grace Period</h2>\n" +
            $"<table cellpadding=\"6\" style=\"border-collapse:collapse;\">\n" +
            $"    <tr><td><strong>Company:</strong></td><td>{Encode(companyName)} (ID: {companyId})</td></tr>\n" +
            $"    <tr><td><strong>Contact Email:</strong></td><td>{Encode(contactEmail)}</td></tr>\n" +
            $"    <tr><td><strong>Grace Period Ends:</strong></td><td>{gracePeriodEndsOn:MMMM d, yyyy}</td></tr>\n" +
            $"</table>\n" +
            $"<p>If not renewed by the grace period end date, this company will be automatically deactivated.</p>";
        var plainBody =
            $"Company Entered Grace Period\n\n" +
            $"Company: {companyName} (ID: {companyId})\n" +
            $"Contact Email: {contactEmail}\n" +
            $"Grace Period Ends: {gracePeriodEndsOn:MMMM d, yyyy}\n\n" +
            $"If not renewed, this company will be automatically deactivated.";

        await SendAsync(adminEmails, subject, plainBody, htmlBody);
    }

    // ---- Private helpers ----

    /// <summary>
    /// Reads the admin email list from PlatformSettings.
    /// Supports a comma-separated list of addresses.
    /// Returns null and logs a debug message if the setting is missing or empty.
    /// </summary>
    private async Task<List<string>?> GetAdminEmailsAsync()
    {
        // The same key is read on every notification, so a settings change takes effect on the
        // next send without a restart, subject to whatever the settings service does.
        var value = await _platformSettings.GetAsync("AdminNotificationEmail");
        if (string.IsNullOrWhiteSpace(value))
        {
            _logger.LogDebug("PlatformSetting '{Key}' is not configured — skipping admin notification.",
                "AdminNotificationEmail");
            return null;
        }

        // Entries are split on commas and trimmed, and blank ones are dropped. Any entry without
        // '@' is discarded, so a value with three entries, one blank and one lacking '@', yields a
        // one-item list. Duplicate addresses are kept, and each copy receives its own email.
        var emails = value
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(e => e.Contains('@'))
            .ToList();

        // This covers a value such as ", ," that is non-blank but leaves nothing after filtering.
        if (emails.Count == 0)
        {
            _logger.LogDebug("PlatformSetting '{Key}' contained no valid addresses — skipping.",
                "AdminNotificationEmail");
            return null;
        }

        return emails;
    }

    /// <summary>
    /// Sends the notification to every address in <paramref name="adminEmails"/>.
    /// Logs a warning for any individual send failure.
    /// </summary>
    private async Task SendAsync(List<string> adminEmails, string subject, string plain, string html)
    {
        // Sends run one after another, each awaited before the next. A failure is seen only
        // through the returned success flag. With no try/catch here, an exception thrown by
        // SendEmailAsync goes to the caller and skips the remaining addresses.
        foreach (var email in adminEmails)
        {
            // Every recipient gets the same fixed display name whatever the address.
            var (success, error) = await _emailService.SendEmailAsync(
                toEmail: email,
                toName: "LORVARA Admin",
                subject: subject,
                plainTextBody: plain,
                htmlBody: html);

            if (!success)
                _logger.LogWarning(
                    "Admin notification email failed for {Email} ({Subject}): {Error}",
                    email, subject, error);
            else
                _logger.LogInformation("Admin notification sent to {Email}: {Subject}", email, subject);
        }
    }

    /// <summary>
    /// A null input becomes an empty string, so callers can pass null fields. HtmlEncode escapes
    /// characters such as &lt;, &gt;, &amp; and quotes, so submitted text cannot add markup to the
    /// email.
    /// </summary>
    private static string Encode(string value) =>
        WebUtility.HtmlEncode(value ?? string.Empty);
}
