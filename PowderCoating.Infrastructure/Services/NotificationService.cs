/*
 * Sends emails, plus one SMS, for quote, job, invoice, payment and chargeback events, and records
 * the outcome of the template-driven ones as NotificationLog rows. Most Notify methods follow one
 * path. They resolve the recipient and company, check the customer's NotifyByEmail flag and build
 * a placeholder dictionary. They then render a company template or a built-in default through
 * LoadTemplateAsync and RenderTemplate, append the address and unsubscribe footer, derive plain
 * text with StripHtml, send, and log Sent, Failed or Skipped. The receipt and chargeback methods
 * build their HTML inline and write no log. Every public method catches and logs its own
 * exceptions, so a failed notification never reaches the caller.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Core.Interfaces;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Keeps no mutable state of its own between calls. Every company, preference, template and
/// customer value comes from the injected services on each call.
/// </summary>
public class NotificationService : INotificationService
{
    private readonly IEmailService _emailService;
    /// <summary>
    /// Used only by NotifySmsConsentGrantedAsync. Every other method sends email.
    /// </summary>
    private readonly ISmsService _smsService;
    /// <summary>
    /// Shared by every lookup and by WriteLog. Because WriteLog calls SaveChangesAsync, any other
    /// pending changes tracked by this context are saved together with a log row.
    /// </summary>
    private readonly ApplicationDbContext _context;
    /// <summary>
    /// Read only as the last fallback for the shop's own address in
    /// NotifyQuoteActedByCustomerAsync.
    /// </summary>
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Supplies the BaseUrl setting, which GetBaseUrlAsync prefers over the live request.
    /// </summary>
    private readonly IPlatformSettingsService _platformSettings;
    private readonly ILogger<NotificationService> _logger;
    private readonly ITenantContext _tenantContext;
    /// <summary>
    /// Fallback source of scheme and host when no BaseUrl setting exists. HttpContext can be null
    /// outside a request, and then the base URL is null, which removes approval and unsubscribe
    /// links.
    /// </summary>
    private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;

    public NotificationService(
        IEmailService emailService,
        ISmsService smsService,
        ApplicationDbContext context,
        IConfiguration configuration,
        IPlatformSettingsService platformSettings,
        ILogger<NotificationService> logger,
        ITenantContext tenantContext,
        Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor)
    {
        _emailService = emailService;
        _smsService = smsService;
        _context = context;
        _configuration = configuration;
        _platformSettings = platformSettings;
        _logger = logger;
        _tenantContext = tenantContext;
        _httpContextAccessor = httpContextAccessor;
    }

    // ----- Quote workflow -----

    public async Task NotifyQuoteSentAsync(Quote quote, byte[]? pdfAttachment = null, string? pdfFilename = null)
    {
        try
        {
            // Company and reply-to data are fetched before the prospect/customer split because
            // both paths use them. A missing company yields the fallback name and a null Company,
            // which leaves the address out of the footer.
            var (companyName, company) = await GetCompanyAsync(quote.CompanyId);
            var (replyToEmail, replyToName) = await GetEmailFromAsync(quote.CompanyId);

            // A null CustomerId marks a prospect quote. This path ignores opt-out flags, sends to
            // ProspectEmail, and logs without a CustomerId. It then returns, so the customer path
            // below never runs for prospects.
            if (quote.CustomerId == null)
            {
                // Prospect quote — email the prospect directly
                if (string.IsNullOrWhiteSpace(quote.ProspectEmail)) return;

                // Name fallback order is contact name, then prospect company name, then "Valued
                // Customer". For example, a blank contact name with a null company name gives
                // "Valued Customer".
                var prospectName = string.IsNullOrWhiteSpace(quote.ProspectContactName)
                    ? (quote.ProspectCompanyName ?? "Valued Customer")
                    : quote.ProspectContactName;

                // The base URL feeds both the approval link and the footer. When it is null,
                // approvalUrl becomes empty and the footer can show only the company address.
                var baseUrl = await GetBaseUrlAsync();
                var values = BuildQuoteSentValues(companyName, prospectName, quote, baseUrl);
                var (subject, htmlBody) = await GetRenderedEmailAsync(
                    quote.CompanyId, NotificationType.QuoteSent, values,
                    $"Your Quote {quote.QuoteNumber} from {companyName}");
                // The token is null, so a prospect never gets an unsubscribe link, only the
                // company address line when the company has an Address.
                htmlBody = AppendUnsubscribeFooterHtml(htmlBody, null, company, baseUrl);
                var plainText = StripHtml(htmlBody);
                // The PDF bytes and filename come straight from the caller with content type
                // application/pdf. Reply-to comes from the company's email preferences and may be
                // null.
                var (sent, error) = await _emailService.SendEmailAsync(
                    quote.ProspectEmail, prospectName, subject, plainText, htmlBody,
                    pdfAttachment, pdfFilename, "application/pdf",
                    replyToEmail, replyToName);
                // Status follows the boolean from the email service, and its error text is stored
                // alongside the rendered subject and plain-text message.
                await WriteLog(new NotificationLog
                {
                    Channel = NotificationChannel.Email,
                    NotificationType = NotificationType.QuoteSent,
                    Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
                    RecipientName = prospectName, Recipient = quote.ProspectEmail,
                    Subject = subject, Message = plainText, ErrorMessage = error,
                    SentAt = DateTime.UtcNow, QuoteId = quote.Id, CompanyId = quote.CompanyId
                });
                return;
            }

            // FindAsync can return an already tracked Customer without a query. A missing customer
            // ends the method silently, with no email and no log.
            var customer = await _context.Customers.FindAsync(quote.CustomerId.Value);
            if (customer == null) return;
            var customerName = GetCustomerDisplayName(customer);

            // There are three outcomes. A customer who is opted in and has an address gets the
            // email and a log row. One who is opted out but has an address gets a Skipped row. One
            // with no address gets nothing and no log.
            if (customer.NotifyByEmail && !string.IsNullOrWhiteSpace(customer.Email))
            {
                var baseUrl = await GetBaseUrlAsync();
                var values = BuildQuoteSentValues(companyName, customerName, quote, baseUrl);
                var (subject, htmlBody) = await GetRenderedEmailAsync(
                    quote.CompanyId, NotificationType.QuoteSent, values,
                    $"Your Quote {quote.QuoteNumber} from {companyName}");
                // Customers get an unsubscribe link built from their UnsubscribeToken whenever a
                // base URL is known. The address part appears only if the company has one.
                htmlBody = AppendUnsubscribeFooterHtml(htmlBody, customer.UnsubscribeToken, company, baseUrl);
                var plainText = StripHtml(htmlBody);
                var (sent, error) = await _emailService.SendEmailAsync(
                    customer.Email, customerName, subject, plainText, htmlBody,
                    pdfAttachment, pdfFilename, "application/pdf",
                    replyToEmail, replyToName);
                await WriteLog(new NotificationLog
                {
                    Channel = NotificationChannel.Email,
                    NotificationType = NotificationType.QuoteSent,
                    Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
                    RecipientName = customerName, Recipient = customer.Email,
                    Subject = subject, Message = plainText, ErrorMessage = error,
                    SentAt = DateTime.UtcNow,
                    CustomerId = customer.Id, QuoteId = quote.Id, CompanyId = quote.CompanyId
                });
            }
            else if (!string.IsNullOrWhiteSpace(customer.Email))
            {
                // The Skipped entry carries the customer and quote ids and the fixed opt-out
                // message from SkippedLog, but no subject.
                await WriteLog(SkippedLog(NotificationChannel.Email, NotificationType.QuoteSent, customerName, customer.Email, quote.CompanyId,
                    customerId: customer.Id, quoteId: quote.Id));
            }
        }
        catch (Exception ex)
        {
            // Failures in lookups, rendering or sending are logged here and swallowed. The calling
            // workflow continues whether or not the email went out.
            _logger.LogError(ex, "NotifyQuoteSentAsync failed for quote {QuoteId}", quote.Id);
        }
    }

    public async Task NotifyQuoteApprovedAsync(Quote quote)
    {
        try
        {
            // Approval mail goes only to a linked customer. A prospect quote with no CustomerId
            // gets no message and no log.
            if (quote.CustomerId == null) return;
            var customer = await _context.Customers.FindAsync(quote.CustomerId.Value);
            if (customer == null) return;

            var (companyName, company) = await GetCompanyAsync(quote.CompanyId);
            var (replyToEmail, replyToName) = await GetEmailFromAsync(quote.CompanyId);
            var customerName = GetCustomerDisplayName(customer);

            if (customer.NotifyByEmail && !string.IsNullOrWhiteSpace(customer.Email))
            {
                // Supplies only the placeholders the default QuoteApproved template uses. Any
                // other {{name}} in a custom template stays in the output as literal text.
                var quoteApprovedValues = new Dictionary<string, string>
                {
                    ["companyName"] = companyName,
                    ["customerName"] = customerName,
                    ["quoteNumber"] = quote.QuoteNumber ?? string.Empty
                };
                var (subject, htmlBody) = await GetRenderedEmailAsync(
                    quote.CompanyId, NotificationType.QuoteApproved, quoteApprovedValues,
                    $"Quote {quote.QuoteNumber} Approved — {companyName}");
                // GetBaseUrlAsync is awaited here only for the footer's unsubscribe link, because
                // this message carries no other links.
                htmlBody = AppendUnsubscribeFooterHtml(htmlBody, customer.UnsubscribeToken, company, await GetBaseUrlAsync());
                var plainText = StripHtml(htmlBody);

                // Named arguments skip the attachment parameters, so this email has no attachment.
                var (sent, error) = await _emailService.SendEmailAsync(
                    customer.Email, customerName, subject, plainText, htmlBody,
                    replyToEmail: replyToEmail, replyToName: replyToName);

                await WriteLog(new NotificationLog
                {
                    Channel = NotificationChannel.Email, NotificationType = NotificationType.QuoteApproved,
                    Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
                    RecipientName = customerName, Recipient = customer.Email, Subject = subject,
                    Message = plainText, ErrorMessage = error, SentAt = DateTime.UtcNow,
                    CustomerId = customer.Id, QuoteId = quote.Id, CompanyId = quote.CompanyId
                });
            }
            else if (!string.IsNullOrWhiteSpace(customer.Email))
            {
                await WriteLog(SkippedLog(NotificationChannel.Email, NotificationType.QuoteApproved, customerName, customer.Email, quote.CompanyId,
                    customerId: customer.Id, quoteId: quote.Id));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "NotifyQuoteApprovedAsync failed for quote {QuoteId}", quote.Id);
        }
    }

    // ----- Job workflow -----

    public async Task NotifyJobStatusChangedAsync(Job job, string newStatusCode, string newStatusDisplayName)
    {
        try
        {
            // Uses the loaded navigation property when present. Otherwise it looks the customer up
            // by CustomerId, and returns quietly when none is found.
            var customer = job.Customer ?? await _context.Customers.FindAsync(job.CustomerId);
            if (customer == null) return;

            var (companyName, company) = await GetCompanyAsync(job.CompanyId);
            var (replyToEmail, replyToName) = await GetEmailFromAsync(job.CompanyId);
            var customerName = GetCustomerDisplayName(customer);

            // Only the exact, case-sensitive code "READY_FOR_PICKUP" switches to the pickup
            // template, subject and log type. Every other code uses the generic status-change
            // template with the display name.
            var notifType = newStatusCode == "READY_FOR_PICKUP"
                ? NotificationType.JobReadyForPickup
                : NotificationType.JobStatusChanged;

            if (customer.NotifyByEmail && !string.IsNullOrWhiteSpace(customer.Email))
            {
                // The leading space lets the sentence follow the status text directly in the
                // template. Without a due date the value is empty, and the {{jobDueDate}}
                // placeholder simply disappears.
                var dueDateLine = job.DueDate.HasValue
                    ? $" Expected completion: {job.DueDate.Value:MMMM d, yyyy}."
                    : string.Empty;

                // The default pickup template ignores jobStatus and jobDueDate. Supplying them
                // anyway does no harm, because RenderTemplate only replaces placeholders that are
                // present.
                var jobStatusValues = new Dictionary<string, string>
                {
                    ["companyName"] = companyName,
                    ["customerName"] = customerName,
                    ["jobNumber"] = job.JobNumber ?? string.Empty,
                    ["jobStatus"] = newStatusDisplayName,
                    ["jobDueDate"] = dueDateLine
                };
                // This subject is used only when no template is found at all, since every built-in
                // email default has its own subject.
                var subjectFallback = newStatusCode == "READY_FOR_PICKUP"
                    ? $"Job {job.JobNumber} Ready for Pickup — {companyName}"
                    : $"Job {job.JobNumber} Status Update — {companyName}";
                var (subject, htmlBody) = await GetRenderedEmailAsync(
                    job.CompanyId, notifType, jobStatusValues, subjectFallback);
                // The footer is appended after rendering, so a custom template cannot remove or
                // reposition it.
                htmlBody = AppendUnsubscribeFooterHtml(htmlBody, customer.UnsubscribeToken, company, await GetBaseUrlAsync());
                var plainText = StripHtml(htmlBody);

                var (sent, error) = await _emailService.SendEmailAsync(
                    customer.Email, customerName, subject, plainText, htmlBody,
                    replyToEmail: replyToEmail, replyToName: replyToName);

                await WriteLog(new NotificationLog
                {
                    Channel = NotificationChannel.Email, NotificationType = notifType,
                    Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
                    RecipientName = customerName, Recipient = customer.Email,
                    Subject = subject, Message = plainText, ErrorMessage = error,
                    SentAt = DateTime.UtcNow,
                    CustomerId = customer.Id, JobId = job.Id, CompanyId = job.CompanyId
                });
            }
            else if (!string.IsNullOrWhiteSpace(customer.Email))
            {
                await WriteLog(SkippedLog(NotificationChannel.Email, notifType, customerName, customer.Email, job.CompanyId,
                    customerId: customer.Id, jobId: job.Id));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "NotifyJobStatusChangedAsync failed for job {JobId}", job.Id);
        }
    }

    public async Task NotifyJobCompletedAsync(Job job)
    {
        try
        {
            var customer = job.Customer ?? await _context.Customers.FindAsync(job.CustomerId);
            if (customer == null) return;

            var (companyName, company) = await GetCompanyAsync(job.CompanyId);
            var (replyToEmail, replyToName) = await GetEmailFromAsync(job.CompanyId);
            var customerName = GetCustomerDisplayName(customer);

            if (customer.NotifyByEmail && !string.IsNullOrWhiteSpace(customer.Email))
            {
                // FinalPrice uses the "C" currency format of the current culture, and the result
                // is HTML-encoded later with the other body values.
                var jobCompletedValues = new Dictionary<string, string>
                {
                    ["companyName"] = companyName,
                    ["customerName"] = customerName,
                    ["jobNumber"] = job.JobNumber ?? string.Empty,
                    ["finalPrice"] = job.FinalPrice.ToString("C")
                };
                var (subject, htmlBody) = await GetRenderedEmailAsync(
                    job.CompanyId, NotificationType.JobCompleted, jobCompletedValues,
                    $"Job {job.JobNumber} Complete — {companyName}");
                htmlBody = AppendUnsubscribeFooterHtml(htmlBody, customer.UnsubscribeToken, company, await GetBaseUrlAsync());
                var plainText = StripHtml(htmlBody);

                var (sent, error) = await _emailService.SendEmailAsync(
                    customer.Email, customerName, subject, plainText, htmlBody,
                    replyToEmail: replyToEmail, replyToName: replyToName);

                await WriteLog(new NotificationLog
                {
                    Channel = NotificationChannel.Email, NotificationType = NotificationType.JobCompleted,
                    Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
                    RecipientName = customerName, Recipient = customer.Email,
                    Subject = subject, Message = plainText, ErrorMessage = error,
                    SentAt = DateTime.UtcNow,
                    CustomerId = customer.Id, JobId = job.Id, CompanyId = job.CompanyId
                });
            }
            else if (!string.IsNullOrWhiteSpace(customer.Email))
            {
                await WriteLog(SkippedLog(NotificationChannel.Email, NotificationType.JobCompleted, customerName, customer.Email, job.CompanyId,
                    customerId: customer.Id, jobId: job.Id));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "NotifyJobCompletedAsync failed for job {JobId}", job.Id);
        }
    }

    // ----- Invoice / Payment -----

    public async Task NotifyInvoiceSentAsync(Invoice invoice, byte[]? pdfAttachment = null, string? pdfFilename = null, string? paymentUrl = null)
    {
        try
        {
            // Same customer resolution as the job methods: the loaded navigation first, then a
            // lookup by CustomerId.
            var customer = invoice.Customer ?? await _context.Customers.FindAsync(invoice.CustomerId);
            if (customer == null) return;

            var (companyName, company) = await GetCompanyAsync(invoice.CompanyId);
            var (replyToEmail, replyToName) = await GetEmailFromAsync(invoice.CompanyId);
            var customerName = GetCustomerDisplayName(customer);

            if (customer.NotifyByEmail && !string.IsNullOrWhiteSpace(customer.Email))
            {

                // Empty when DueDate is null, so the invoice sentence ends without a due-date
                // clause. Otherwise it appends the month name, day and year.
                var invoiceDueDateLine = invoice.DueDate.HasValue
                    ? $" Payment is due by {invoice.DueDate.Value:MMMM d, yyyy}."
                    : string.Empty;

                // InvoiceNumber goes in raw. HtmlEncodeValues encodes it only for the body render,
                // while the subject gets the raw text.
                var invoiceSentValues = new Dictionary<string, string>
                {
                    ["companyName"] = companyName,
                    ["customerName"] = customerName,
                    ["invoiceNumber"] = invoice.InvoiceNumber,
                    ["invoiceTotal"] = invoice.Total.ToString("C"),
                    ["invoiceDueDate"] = invoiceDueDateLine
                };
                var (subject, htmlBody) = await GetRenderedEmailAsync(
                    invoice.CompanyId, NotificationType.InvoiceSent, invoiceSentValues,
                    $"Invoice {invoice.InvoiceNumber} from {companyName}");

                // Append pay-online button when a payment URL is available
                if (!string.IsNullOrEmpty(paymentUrl))
                {
                    // The pay button is added after template rendering and before the footer, so
                    // it always sits between the template body and the footer. The URL is
                    // HTML-encoded for the href. The expiry sentence is fixed wording and is not
                    // checked against the link here.
                    htmlBody += $@"<div style=""margin:24px 0;text-align:center;"">
  <a href=""{System.Net.WebUtility.HtmlEncode(paymentUrl)}"" style=""background:#198754;color:#fff;padding:12px 28px;border-radius:6px;text-decoration:none;font-weight:600;font-size:15px;"">
    Pay Invoice Online
  </a>
  <p style=""margin-top:8px;font-size:12px;color:#6c757d;"">
    This link expires in 5 days. You may also pay in person at our shop.
  </p>
</div>";
                }

                // The footer goes onto the body that already includes any pay button, and the
                // result is kept separately as finalHtml.
                var finalHtml = AppendUnsubscribeFooterHtml(htmlBody, customer.UnsubscribeToken, company, await GetBaseUrlAsync());
                // With a payment URL, the plain text comes from the body without the footer, and
                // the URL is appended explicitly because StripHtml drops the href along with the
                // anchor tag. Without one, the full footered HTML is stripped.
                var plainText = !string.IsNullOrEmpty(paymentUrl)
                    ? StripHtml(htmlBody) + "\r\n\r\nPay online: " + paymentUrl
                    : StripHtml(finalHtml);

                // Sends finalHtml together with the optional PDF, and the plain text chosen above
                // as the text part.
                var (sent, error) = await _emailService.SendEmailAsync(
                    customer.Email, customerName, subject, plainText, finalHtml,
                    pdfAttachment, pdfFilename, "application/pdf",
                    replyToEmail, replyToName);

                await WriteLog(new NotificationLog
                {
                    Channel = NotificationChannel.Email, NotificationType = NotificationType.InvoiceSent,
                    Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
                    RecipientName = customerName, Recipient = customer.Email,
                    Subject = subject, Message = plainText, ErrorMessage = error,
                    SentAt = DateTime.UtcNow,
                    CustomerId = customer.Id, InvoiceId = invoice.Id, CompanyId = invoice.CompanyId
                });
            }
            else if (!string.IsNullOrWhiteSpace(customer.Email))
            {
                await WriteLog(SkippedLog(NotificationChannel.Email, NotificationType.InvoiceSent, customerName, customer.Email, invoice.CompanyId,
                    customerId: customer.Id, invoiceId: invoice.Id));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "NotifyInvoiceSentAsync failed for invoice {InvoiceId}", invoice.Id);
        }
    }

    public async Task NotifyPaymentReceivedAsync(Invoice invoice, Payment payment)
    {
        try
        {
            var customer = invoice.Customer ?? await _context.Customers.FindAsync(invoice.CustomerId);
            if (customer == null) return;

            var (companyName, company) = await GetCompanyAsync(invoice.CompanyId);
            var (replyToEmail, replyToName) = await GetEmailFromAsync(invoice.CompanyId);
            var customerName = GetCustomerDisplayName(customer);

            if (customer.NotifyByEmail && !string.IsNullOrWhiteSpace(customer.Email))
            {
                // A positive balance such as 40 becomes " Remaining balance: " plus 40 in the
                // current culture's currency format. Zero or a negative balance gives the
                // paid-in-full sentence instead.
                var balanceMsg = invoice.BalanceDue > 0
                    ? $" Remaining balance: {invoice.BalanceDue:C}."
                    : " Your account is paid in full.";

                var paymentReceivedValues = new Dictionary<string, string>
                {
                    ["companyName"] = companyName,
                    ["customerName"] = customerName,
                    ["invoiceNumber"] = invoice.InvoiceNumber,
                    ["paymentAmount"] = payment.Amount.ToString("C"),
                    ["paymentDate"] = payment.PaymentDate.ToString("MMMM d, yyyy"),
                    ["balanceDue"] = balanceMsg
                };
                var (subject, htmlBody) = await GetRenderedEmailAsync(
                    invoice.CompanyId, NotificationType.PaymentReceived, paymentReceivedValues,
                    $"Payment Received — Invoice {invoice.InvoiceNumber}");
                htmlBody = AppendUnsubscribeFooterHtml(htmlBody, customer.UnsubscribeToken, company, await GetBaseUrlAsync());
                var plainText = StripHtml(htmlBody);

                var (sent, error) = await _emailService.SendEmailAsync(
                    customer.Email, customerName, subject, plainText, htmlBody,
                    replyToEmail: replyToEmail, replyToName: replyToName);

                await WriteLog(new NotificationLog
                {
                    Channel = NotificationChannel.Email, NotificationType = NotificationType.PaymentReceived,
                    Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
                    RecipientName = customerName, Recipient = customer.Email,
                    Subject = subject, Message = plainText, ErrorMessage = error,
                    SentAt = DateTime.UtcNow,
                    CustomerId = customer.Id, InvoiceId = invoice.Id, CompanyId = invoice.CompanyId
                });
            }
            else if (!string.IsNullOrWhiteSpace(customer.Email))
            {
                await WriteLog(SkippedLog(NotificationChannel.Email, NotificationType.PaymentReceived, customerName, customer.Email, invoice.CompanyId,
                    customerId: customer.Id, invoiceId: invoice.Id));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "NotifyPaymentReceivedAsync failed for invoice {InvoiceId}", invoice.Id);
        }
    }

    public async Task NotifyPaymentReminderAsync(Invoice invoice, int daysOverdue)
    {
        try
        {
            var customer = invoice.Customer ?? await _context.Customers.FindAsync(invoice.CustomerId);
            if (customer == null) return;

            var (companyName, company) = await GetCompanyAsync(invoice.CompanyId);
            var (replyToEmail, replyToName) = await GetEmailFromAsync(invoice.CompanyId);
            var customerName = GetCustomerDisplayName(customer);

            if (customer.NotifyByEmail && !string.IsNullOrWhiteSpace(customer.Email))
            {
                // A null due date renders as "N/A", because the default reminder sentence "was due
                // on {{dueDate}}" has no way to omit the value.
                var dueDateStr = invoice.DueDate.HasValue ? invoice.DueDate.Value.ToString("MMMM d, yyyy") : "N/A";
                var reminderValues = new Dictionary<string, string>
                {
                    ["companyName"] = companyName,
                    ["customerName"] = customerName,
                    ["invoiceNumber"] = invoice.InvoiceNumber,
                    ["invoiceTotal"] = invoice.Total.ToString("C"),
                    ["balanceDue"] = invoice.BalanceDue.ToString("C"),
                    ["dueDate"] = dueDateStr,
                    ["daysOverdue"] = daysOverdue.ToString()
                };
                // daysOverdue comes from the caller and is not computed here. For example, 14
                // yields "(14 days overdue)" in both the fallback subject and the default body.
                var (subject, htmlBody) = await GetRenderedEmailAsync(
                    invoice.CompanyId, NotificationType.PaymentReminder, reminderValues,
                    $"Payment Reminder — Invoice {invoice.InvoiceNumber} ({daysOverdue} days overdue)");
                htmlBody = AppendUnsubscribeFooterHtml(htmlBody, customer.UnsubscribeToken, company, await GetBaseUrlAsync());
                var plainText = StripHtml(htmlBody);

                var (sent, error) = await _emailService.SendEmailAsync(
                    customer.Email, customerName, subject, plainText, htmlBody,
                    replyToEmail: replyToEmail, replyToName: replyToName);

                await WriteLog(new NotificationLog
                {
                    Channel = NotificationChannel.Email, NotificationType = NotificationType.PaymentReminder,
                    Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
                    RecipientName = customerName, Recipient = customer.Email,
                    Subject = subject, Message = plainText, ErrorMessage = error,
                    SentAt = DateTime.UtcNow,
                    CustomerId = customer.Id, InvoiceId = invoice.Id, CompanyId = invoice.CompanyId
                });
            }
            else if (!string.IsNullOrWhiteSpace(customer.Email))
            {
                await WriteLog(SkippedLog(NotificationChannel.Email, NotificationType.PaymentReminder, customerName, customer.Email, invoice.CompanyId,
                    customerId: customer.Id, invoiceId: invoice.Id));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "NotifyPaymentReminderAsync failed for invoice {InvoiceId}", invoice.Id);
        }
    }

    // ----- Customer-initiated actions -----

    public async Task NotifyQuoteActedByCustomerAsync(Quote quote, bool approved, string? declineReason)
    {
        try
        {
            var (companyName, company) = await GetCompanyAsync(quote.CompanyId);
            var (replyToEmail, replyToName) = await GetEmailFromAsync(quote.CompanyId);

            // Preferences are read directly because the recipient here is the shop itself, not a
            // customer. GetEmailFromAsync below reads the same row again for the reply-to.
            var prefs = await _context.CompanyPreferences
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.CompanyId == quote.CompanyId && !p.IsDeleted);

            // The ?? chain falls through only on null. If EmailFromAddress is an empty string, the
            // configuration value is not consulted, and the whitespace check below ends the
            // method.
            var companyEmail = prefs?.EmailFromAddress ?? _configuration["SendGrid:FromEmail"] ?? string.Empty;

            // With no address from either source, the notification is abandoned with a warning and
            // no log row.
            if (string.IsNullOrWhiteSpace(companyEmail))
            {
                _logger.LogWarning("No company email configured for QuoteActedByCustomer notification for quote {QuoteId}", quote.Id);
                return;
            }

            // Name resolution order is the loaded Customer, then a lookup by CustomerId ("Unknown
            // Customer" if nothing is found), then the prospect contact name, then the prospect
            // company name, then "Prospect".
            var customerName = quote.Customer != null
                ? GetCustomerDisplayName(quote.Customer)
                : quote.CustomerId.HasValue
                    ? (await _context.Customers.FindAsync(quote.CustomerId.Value) is { } c ? GetCustomerDisplayName(c) : "Unknown Customer")
                    : string.IsNullOrWhiteSpace(quote.ProspectContactName)
                        ? quote.ProspectCompanyName ?? "Prospect"
                        : quote.ProspectContactName;

            var action = approved ? "APPROVED" : "DECLINED";
            // The reason is HTML-encoded here. Because declineReasonSection is listed in
            // MarkupTemplateKeys, HtmlEncodeValues leaves this fragment unencoded. The section is
            // empty for approvals and for a blank reason.
            var declineSection = !approved && !string.IsNullOrWhiteSpace(declineReason)
                ? $"<p><strong>Reason for declining:</strong><br/>{System.Net.WebUtility.HtmlEncode(declineReason)}</p>"
                : string.Empty;

            var custActedValues = new Dictionary<string, string>
            {
                ["companyName"] = companyName,
                ["customerName"] = customerName,
                ["quoteNumber"] = quote.QuoteNumber ?? string.Empty,
                ["response"] = action,
                ["declineReasonSection"] = declineSection
            };
            var custActedFallback = approved
                ? $"Quote {quote.QuoteNumber} APPROVED — {customerName}"
                : $"Quote {quote.QuoteNumber} DECLINED — {customerName}";
            var (subject, htmlBody) = await GetRenderedEmailAsync(
                quote.CompanyId, NotificationType.QuoteActedByCustomer, custActedValues, custActedFallback);
            // This email goes to the shop, so there is no unsubscribe token, and only the company
            // address line can appear.
            htmlBody = AppendUnsubscribeFooterHtml(htmlBody, null, company, await GetBaseUrlAsync());
            var plainText = StripHtml(htmlBody);

            // The recipient is the shop address with companyName as display name. The opt-out
            // flags of the customer play no part.
            var (sent, error) = await _emailService.SendEmailAsync(
                companyEmail, companyName, subject, plainText, htmlBody,
                replyToEmail: replyToEmail, replyToName: replyToName);

            // CustomerId is copied from the quote and is null for prospect quotes.
            await WriteLog(new NotificationLog
            {
                Channel = NotificationChannel.Email, NotificationType = NotificationType.QuoteActedByCustomer,
                Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
                RecipientName = companyName, Recipient = companyEmail,
                Subject = subject, Message = plainText, ErrorMessage = error,
                SentAt = DateTime.UtcNow,
                CustomerId = quote.CustomerId, QuoteId = quote.Id, CompanyId = quote.CompanyId
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "NotifyQuoteActedByCustomerAsync failed for quote {QuoteId}", quote.Id);
        }
    }

    public async Task NotifySmsConsentGrantedAsync(Customer customer)
    {
        try
        {
            // Only a customer who opted into SMS and has a mobile number gets the confirmation.
            if (!customer.NotifyBySms || string.IsNullOrWhiteSpace(customer.MobilePhone)) return;

            // Only the company name is needed, and the Company entity is discarded.
            var (companyName, _) = await GetCompanyAsync(customer.CompanyId);
            var customerName = GetCustomerDisplayName(customer);
            // The fallback text is rendered with these values before the template lookup runs,
            // even when a company template then replaces it. The JobAccepted SMS default is
            // present in DefaultTemplates and uses only companyName.
            var consentValues = new Dictionary<string, string>
            {
                ["companyName"] = companyName,
                ["customerName"] = customerName
            };
            // Without a company template the built-in enrolment text (the job-accepted SMS) is sent.
            var message = await GetRenderedSmsAsync(
                customer.CompanyId, NotificationType.SmsConsentConfirmation, consentValues,
                RenderTemplate(DefaultTemplates.Get(NotificationType.JobAccepted, NotificationChannel.Sms)!.Value.Body, consentValues));

            // SMS text is never HTML-encoded and gets no footer. The message is sent exactly as
            // rendered.
            var (sent, error) = await _smsService.SendSmsAsync(customer.MobilePhone, message);

            await WriteLog(new NotificationLog
            {
                Channel = NotificationChannel.Sms, NotificationType = NotificationType.SmsConsentConfirmation,
                Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
                RecipientName = customerName, Recipient = customer.MobilePhone,
                Message = message, ErrorMessage = error, SentAt = DateTime.UtcNow,
                CustomerId = customer.Id, CompanyId = customer.CompanyId
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "NotifySmsConsentGrantedAsync failed for customer {CustomerId}", customer.Id);
        }
    }

    // ----- Template helpers -----

    private static class DefaultTemplates
    {
        /// <summary>
        /// Keyed by (type, channel). The SMS entries carry a null subject, which the null checks in
        /// GetRenderedEmailAsync and the body-only use in GetRenderedSmsAsync both tolerate.
        /// Placeholders are {{name}} tokens filled by RenderTemplate.
        /// </summary>
        private static readonly Dictionary<(NotificationType, NotificationChannel), (string Subject, string Body)> _all =
            new()
            {
                // ---- Email: Quote sent ----
                [(NotificationType.QuoteSent, NotificationChannel.Email)] =
                    ("Your Quote {{quoteNumber}} from {{companyName}}",
                     "<p>Dear {{customerName}},</p>" +
                     "<p>Thank you for your interest. Quote <strong>{{quoteNumber}}</strong> for <strong>{{quoteTotal}}</strong>{{quoteExpiry}} has been prepared for your review.</p>" +
                     "<p style=\"margin:24px 0;text-align:center;\"><a href=\"{{approvalUrl}}\" style=\"background:#4f46e5;color:#fff;padding:12px 28px;border-radius:8px;text-decoration:none;font-weight:600;display:inline-block;\">View &amp; Approve Your Quote</a></p>" +
                     "<p style=\"font-size:0.85rem;color:#6b7280;\">Or copy this link: {{approvalUrl}}</p>" +
                     "<p>Thank you for choosing {{companyName}}.</p>"),

                // ---- Email: Quote approved ----
                [(NotificationType.QuoteApproved, NotificationChannel.Email)] =
                    ("Quote {{quoteNumber}} Approved — {{companyName}}",
                     "<p>Dear {{customerName}},</p>" +
                     "<p>Your quote <strong>{{quoteNumber}}</strong> has been approved. We'll be in touch to schedule the work.</p>" +
                     "<p>Thank you for choosing {{companyName}}.</p>"),

                // ---- Email: Job status changed ----
                [(NotificationType.JobStatusChanged, NotificationChannel.Email)] =
                    ("Job {{jobNumber}} Status Update — {{companyName}}",
                     "<p>Dear {{customerName}},</p>" +
                     "<p>Your job <strong>{{jobNumber}}</strong> status is now: <strong>{{jobStatus}}</strong>.{{jobDueDate}}</p>" +
                     "<p>Thank you for choosing {{companyName}}.</p>"),

                // ---- Email: Job ready for pickup ----
                [(NotificationType.JobReadyForPickup, NotificationChannel.Email)] =
                    ("Job {{jobNumber}} Ready for Pickup — {{companyName}}",
                     "<p>Dear {{customerName}},</p>" +
                     "<p>Your job <strong>{{jobNumber}}</strong> is ready for pickup!</p>" +
                     "<p>Thank you for choosing {{companyName}}.</p>"),

                // ---- SMS: Job ready for pickup ----
                [(NotificationType.JobReadyForPickup, NotificationChannel.Sms)] =
                    ((string?)null,
                     "{{companyName}}: Job {{jobNumber}} is ready for pickup! Reply STOP to opt out."),

                // ---- Email: Job completed ----
                [(NotificationType.JobCompleted, NotificationChannel.Email)] =
                    ("Job {{jobNumber}} Complete — {{companyName}}",
                     "<p>Dear {{customerName}},</p>" +
                     "<p>Your job <strong>{{jobNumber}}</strong> is complete. Final price: <strong>{{finalPrice}}</strong>. It is now ready for pickup.</p>" +
                     "<p>Thank you for choosing {{companyName}}.</p>"),

                // ---- SMS: Job completed ----
                [(NotificationType.JobCompleted, NotificationChannel.Sms)] =
                    ((string?)null,
                     "{{companyName}}: Job {{jobNumber}} is done and ready for pickup! Reply STOP to opt out."),

                // ---- SMS: Job accepted — join text-update list ----
                [(NotificationType.JobAccepted, NotificationChannel.Sms)] =
                    ((string?)null,
                     "{{companyName}}: You're now enrolled for SMS job & pickup updates. Reply STOP at any time to opt out. Msg & data rates may apply."),

                // ---- Email: Invoice sent ----
                [(NotificationType.InvoiceSent, NotificationChannel.Email)] =
                    ("Invoice {{invoiceNumber}} from {{companyName}}",
                     "<p>Dear {{customerName}},</p>" +
                     "<p>Please find your invoice <strong>{{invoiceNumber}}</strong> for <strong>{{invoiceTotal}}</strong> attached.{{invoiceDueDate}}</p>" +
                     "<p>Thank you for your business with {{companyName}}.</p>"),

                // ---- Email: Payment received ----
                [(NotificationType.PaymentReceived, NotificationChannel.Email)] =
                    ("Payment Received — Invoice {{invoiceNumber}}",
                     "<p>Dear {{customerName}},</p>" +
                     "<p>We have received your payment of <strong>{{paymentAmount}}</strong> on {{paymentDate}} for invoice <strong>{{invoiceNumber}}</strong>.{{balanceDue}}</p>" +
                     "<p>Thank you for your business with {{companyName}}.</p>"),

                // ---- Email: Quote acted by customer (sent TO shop) ----
                [(NotificationType.QuoteActedByCustomer, NotificationChannel.Email)] =
                    ("Customer Response: Quote {{quoteNumber}} — {{companyName}}",
                     "<p>Hello,</p>" +
                     "<p>A customer has responded to quote <strong>{{quoteNumber}}</strong>.</p>" +
                     "<p><strong>Customer:</strong> {{customerName}}<br/><strong>Response:</strong> {{response}}</p>" +
                     "{{declineReasonSection}}" +
                     "<p>Log in to the portal to review and follow up.</p>"),

                // ---- Email: Payment reminder ----
                [(NotificationType.PaymentReminder, NotificationChannel.Email)] =
                    ("Payment Reminder — Invoice {{invoiceNumber}} ({{daysOverdue}} days overdue)",
                     "<p>Dear {{customerName}},</p>" +
                     "<p>This is a friendly reminder that invoice <strong>{{invoiceNumber}}</strong> for <strong>{{invoiceTotal}}</strong> was due on <strong>{{dueDate}}</strong> and is now <strong>{{daysOverdue}} days overdue</strong>.</p>" +
                     "<p>Outstanding balance: <strong>{{balanceDue}}</strong></p>" +
                     "<p>Please arrange payment at your earliest convenience. If you have already sent payment, please disregard this notice.</p>" +
                     "<p>Thank you for your business with {{companyName}}.</p>"),
            };

        /// <summary>
        /// Returns null for any pair without an entry, such as SmsConsentConfirmation or any SMS
        /// variant of the quote and invoice types. Callers then use their own fallback.
        /// </summary>
        public static (string Subject, string Body)? Get(NotificationType type, NotificationChannel channel)
            => _all.TryGetValue((type, channel), out var t) ? t : null;
    }

    /// <summary>
    /// Only a matching company row that is not deleted and is active is used. A missing,
    /// soft-deleted or inactive row falls back to the built-in default for the same type and
    /// channel.
    /// </summary>
    private async Task<(string Subject, string Body)?> LoadTemplateAsync(
        int companyId, NotificationType type, NotificationChannel channel)
    {
        var template = await _context.NotificationTemplates
            .AsNoTracking()
            .FirstOrDefaultAsync(t => t.CompanyId == companyId
                && t.NotificationType == type
                && t.Channel == channel
                && !t.IsDeleted);

        if (template != null && template.IsActive)
            return (template.Subject, template.Body);

        return DefaultTemplates.Get(type, channel);
    }

    /// <summary>
    /// The subject is rendered with raw values and the body with HTML-encoded ones. For example,
    /// customerName "A &amp; B" appears as "A &amp; B" in the subject and "A &amp;amp; B" in the
    /// body. With no template at all, the subject is the caller's default and the body is empty, so
    /// the email holds only the footer, if any.
    /// </summary>
    private async Task<(string Subject, string Body)> GetRenderedEmailAsync(
        int companyId, NotificationType type,
        Dictionary<string, string> values, string defaultSubject)
    {
        var template = await LoadTemplateAsync(companyId, type, NotificationChannel.Email);
        var subject = template?.Subject != null ? RenderTemplate(template.Value.Subject, values) : defaultSubject;
        var body = template?.Body != null ? RenderTemplate(template.Value.Body, HtmlEncodeValues(values)) : string.Empty;
        return (subject, body);
    }

    /// <summary>Template keys whose values are already HTML fragments.</summary>
    private static readonly HashSet<string> MarkupTemplateKeys =
        new(StringComparer.OrdinalIgnoreCase) { "declineReasonSection" };

    /// <summary>
    /// Returns a new dictionary and leaves the caller's values unencoded for the subject render.
    /// Keys in MarkupTemplateKeys pass through unchanged, so callers must encode any user text
    /// inside those fragments themselves.
    /// </summary>
    private static Dictionary<string, string> HtmlEncodeValues(Dictionary<string, string> values)
    {
        var encoded = new Dictionary<string, string>(values.Count);
        foreach (var kv in values)
            encoded[kv.Key] = MarkupTemplateKeys.Contains(kv.Key)
                ? kv.Value
                : System.Net.WebUtility.HtmlEncode(kv.Value);
        return encoded;
    }

    /// <summary>
    /// Values are inserted raw because SMS is plain text, and any subject on an SMS template is
    /// ignored. When no template is found, defaultBody is returned unchanged, so callers pass it in
    /// already rendered.
    /// </summary>
    private async Task<string> GetRenderedSmsAsync(
        int companyId, NotificationType type,
        Dictionary<string, string> values, string defaultBody)
    {
        var template = await LoadTemplateAsync(companyId, type, NotificationChannel.Sms);
        return template?.Body != null ? RenderTemplate(template.Value.Body, values) : defaultBody;
    }

    /// <summary>
    /// Replaces each {{key}} case-insensitively, so {{CompanyName}} in a custom template also
    /// matches the companyName value. Placeholders with no value stay literal; for example,
    /// {{quoteTotal}} in a custom QuoteApproved template is left as typed.
    /// </summary>
    private static string RenderTemplate(string template, Dictionary<string, string> values)
    {
        foreach (var kv in values)
            template = template.Replace("{{" + kv.Key + "}}", kv.Value, StringComparison.OrdinalIgnoreCase);
        return template;
    }

    /// <summary>Strip HTML tags and decode entities to produce plain text for logging.</summary>
    private static string StripHtml(string html)
    {
        // An empty body, as produced when no template exists, yields empty plain text.
        if (string.IsNullOrEmpty(html))
            return string.Empty;
        // Line-break tags are turned into newlines before the generic tag removal, so they survive
        // it. For example, "<p>Hi<br/>there</p>" first becomes "Hi\nthere</p>".
        var text = System.Text.RegularExpressions.Regex.Replace(html, "<br\\s*/?>",  "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        text = System.Text.RegularExpressions.Regex.Replace(text, "</p>",            "\n\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // The footer's hr becomes a "---" separator line in the plain text.
        text = System.Text.RegularExpressions.Regex.Replace(text, "<hr[^>]*>",        "\n---\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // Tags are removed before entities are decoded, so encoded text such as "&lt;b&gt;"
        // survives as literal "<b>" instead of being stripped as a tag.
        text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>",          string.Empty);
        // &nbsp; is replaced before decoding because HtmlDecode would produce U+00A0, which the
        // space-collapsing pattern below does not match.
        text = text.Replace("&nbsp;", " ");
        text = System.Net.WebUtility.HtmlDecode(text);
        // Collapses runs of two or more spaces, for example the spaces left where indented inline
        // HTML lost its tags.
        text = System.Text.RegularExpressions.Regex.Replace(text, @" {2,}", " ");
        // Caps blank lines at one. For example, a body ending in "</p>" followed by the footer hr
        // gives "\n\n\n---\n", which becomes "\n\n---\n".
        text = System.Text.RegularExpressions.Regex.Replace(text, @"\n{3,}", "\n\n");
        return text.Trim();
    }

    /// <summary>Builds template values for QuoteSent email (used by NotifyQuoteSentAsync).</summary>
    private Dictionary<string, string> BuildQuoteSentValues(
        string companyName, string recipientName, Quote quote, string? baseUrl)
    {
        // The leading space lets the clause sit directly after the total in the default template.
        // Without an expiration date the value is empty and the clause disappears.
        var quoteExpiryLine = quote.ExpirationDate.HasValue
            ? $" valid until {quote.ExpirationDate.Value:MMMM d, yyyy}"
            : string.Empty;

        // Build the customer approval URL using the configured base URL
        var approvalUrl = !string.IsNullOrEmpty(quote.ApprovalToken) && !string.IsNullOrEmpty(baseUrl)
            ? $"{baseUrl}/quote-approval/{quote.ApprovalToken}"
            : string.Empty;

        // GetBaseUrlAsync trims any trailing slash, so the approval path is joined with a single
        // slash. When the token or base URL is missing, approvalUrl is an empty string.
        return new Dictionary<string, string>
        {
            ["companyName"]  = companyName,
            ["customerName"] = recipientName,
            ["quoteNumber"]  = quote.QuoteNumber ?? string.Empty,
            ["quoteTotal"]   = quote.Total.ToString("C"),
            ["quoteExpiry"]  = quoteExpiryLine,
            ["approvalUrl"]  = approvalUrl
        };
    }

    // ----- Private helpers -----

    /// <summary>
    /// Appends a pre-rendered HTML footer with the company address and/or the unsubscribe link to an email body.
    /// Uses inline styles only (email clients strip <style> blocks).
    /// No-ops when there is neither a token with a base URL nor a company address.
    /// </summary>
    private static string AppendUnsubscribeFooterHtml(string htmlBody, string? token, Company? company = null, string? baseUrl = null)
    {
        // An unsubscribe link needs both a token and a base URL. An address needs a Company whose
        // Address is not blank, even if the other address parts are set.
        var hasToken = !string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(baseUrl);
        var hasAddress = company is not null && !string.IsNullOrWhiteSpace(company.Address);

        if (!hasToken && !hasAddress)
            return htmlBody;

        // The footer opens with an hr, which StripHtml later turns into a "---" line in the plain
        // text.
        var footer = "<hr style=\"border: none; border-top: 1px solid #eee; margin: 24px 0;\"><p style=\"font-size: 0.8em; color: #888; margin: 0;\">";
        if (hasAddress)
        {
            // The company name and the joined address are each HTML-encoded. A " | " separator
            // follows only when an unsubscribe link comes next.
            var address = BuildAddressLine(company!);
            footer += System.Net.WebUtility.HtmlEncode(company!.CompanyName!) + " | " + System.Net.WebUtility.HtmlEncode(address);
            if (hasToken) footer += " | ";
        }
        if (hasToken)
        {
            // The token is placed in the path as-is, and the whole URL is HTML-encoded for the
            // href attribute.
            var url = $"{baseUrl}/Unsubscribe/Email/{token}";
            footer += $"<a href=\"{System.Net.WebUtility.HtmlEncode(url)}\" style=\"color: #888;\">Unsubscribe</a>";
        }
        footer += "</p>";

        return htmlBody + footer;
    }

    /// <summary>
    /// Keeps only the non-blank parts in a fixed order and joins them with ", ". For example, with
    /// Address and ZipCode set but City and State blank, the result is Address + ", " + ZipCode.
    /// </summary>
    private static string BuildAddressLine(Company company)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(company.Address)) parts.Add(company.Address);
        if (!string.IsNullOrWhiteSpace(company.City)) parts.Add(company.City);
        if (!string.IsNullOrWhiteSpace(company.State)) parts.Add(company.State);
        if (!string.IsNullOrWhiteSpace(company.ZipCode)) parts.Add(company.ZipCode);
        return string.Join(", ", parts);
    }

    /// <summary>Resolves the platform BaseUrl from settings, falling back to the current HTTP request.</summary>
    private async Task<string?> GetBaseUrlAsync()
    {
        // A configured value wins over the request. Its trailing slashes are trimmed, so paths
        // appended later, such as "/Unsubscribe/Email/", do not produce a double slash.
        var configured = await _platformSettings.GetAsync("BaseUrl");
        if (!string.IsNullOrWhiteSpace(configured)) return configured.TrimEnd('/');

        // Falls back to the current request's scheme and host. With no HttpContext, the result is
        // null.
        var request = _httpContextAccessor.HttpContext?.Request;
        return request != null ? $"{request.Scheme}://{request.Host}" : null;
    }

    /// <summary>
    /// Builds an unsaved log with a fixed opt-out message and no subject. Only the ids the caller
    /// passes are set; the rest stay null.
    /// </summary>
    private static NotificationLog SkippedLog(
        NotificationChannel channel, NotificationType type,
        string name, string? recipient, int companyId,
        int? customerId = null, int? jobId = null, int? quoteId = null, int? invoiceId = null)
        => new()
        {
            Channel = channel,
            NotificationType = type,
            Status = NotificationStatus.Skipped,
            RecipientName = name,
            Recipient = recipient,
            Message = "Notification skipped — customer opted out.",
            SentAt = DateTime.UtcNow,
            CustomerId = customerId,
            JobId = jobId,
            QuoteId = quoteId,
            InvoiceId = invoiceId,
            CompanyId = companyId
        };

    /// <summary>
    /// Log failures are caught and only logged, so a database error here never turns a sent email
    /// into an exception. SaveChangesAsync persists every change pending on this context, not just
    /// the new log row.
    /// </summary>
    private async Task WriteLog(NotificationLog log)
    {
        try
        {
            await _context.NotificationLogs.AddAsync(log);
            await _context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to write notification log");
        }
    }


    /// <summary>
    /// A missing company yields the name "Powder Coating" and a null Company. Callers pass that
    /// Company to the footer, which then omits the address.
    /// </summary>
    private async Task<(string CompanyName, Company? Company)> GetCompanyAsync(int companyId)
    {
        var company = await _context.Companies.FindAsync(companyId);
        var name = company?.CompanyName ?? "Powder Coating";
        return (name, company);
    }

    /// <summary>
    /// Takes the first preferences row for the company that is not soft-deleted. Both values are
    /// null when no such row exists.
    /// </summary>
    private async Task<(string? Email, string? Name)> GetEmailFromAsync(int companyId)
    {
        var prefs = await _context.CompanyPreferences
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.CompanyId == companyId && !p.IsDeleted);
        return (prefs?.EmailFromAddress, prefs?.EmailFromName);
    }

    /// <summary>Send the customer a receipt for an online invoice payment.</summary>
    public async Task NotifyOnlinePaymentReceivedAsync(Invoice invoice, decimal amountPaid, decimal surchargePaid, string? paymentIntentId)
    {
        try
        {
            // Loaded without tracking. A missing customer or a blank email ends the method
            // quietly. Unlike the template-driven methods, there is no NotifyByEmail check, no
            // footer and no log row.
            var customer = invoice.Customer ?? await _context.Customers.AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == invoice.CustomerId);
            if (customer is null || string.IsNullOrWhiteSpace(customer.Email)) return;

            var customerName = GetCustomerDisplayName(customer);

            // Excludes soft-deleted companies and falls back to "Your Service Provider", unlike
            // GetCompanyAsync.
            var company = await _context.Companies.AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == invoice.CompanyId && !c.IsDeleted);
            var companyName = company?.CompanyName ?? "Your Service Provider";

            var (replyToEmail, replyToName) = await GetEmailFromAsync(invoice.CompanyId);

            var subject    = $"Payment Received — Invoice {invoice.InvoiceNumber}";
            // The processing-fee line, and the matching table row below, appear only when
            // surchargePaid is positive.
            var surchargeLine = surchargePaid > 0 ? $"\n  Processing Fee:  {surchargePaid:C}" : string.Empty;
            // Clamped at zero, so an overpaid invoice with BalanceDue -5 shows 0 and the
            // fully-paid wording.
            var balanceLeft = Math.Max(0m, invoice.BalanceDue);

            // The plain text is written by hand rather than stripped from the HTML.
            // paymentIntentId is interpolated raw, so a null reference shows as an empty value.
            var plainText = $"Hi {customerName},\n\nWe have received your payment. Thank you!\n\n" +
                            $"  Invoice:       {invoice.InvoiceNumber}\n" +
                            $"  Amount Paid:   {amountPaid:C}{surchargeLine}\n" +
                            $"  Reference:     {paymentIntentId}\n" +
                            $"  Balance Due:   {balanceLeft:C}\n\n" +
                            (balanceLeft > 0 ? "A remaining balance is still outstanding on this invoice." : "This invoice is now fully paid. No further action is required.") +
                            $"\n\nThank you for your business,\n{companyName}";

            var surchargeRow = surchargePaid > 0
                ? $"<tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Processing Fee</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;'>{surchargePaid:C}</td></tr>"
                : string.Empty;

            // The balance is shown in one color while money is still owed and in another when it
            // reaches zero.
            var balanceLine = $"<strong style='color:{(balanceLeft > 0 ? "#dc2626" : "#16a34a")};'>{balanceLeft:C}</strong>";

            // Text values are HTML-encoded, and the amounts are currency-formatted numbers that
            // need no encoding.
            var body = $@"<div style='font-family:sans-serif;max-width:600px;margin:auto;'>
<h2 style='color:#4f46e5;'>Payment Received</h2>
<p>Hi {System.Net.WebUtility.HtmlEncode(customerName)},</p>
<p>We have received your payment. Thank you!</p>
<table style='width:100%;border-collapse:collapse;margin:16px 0;'>
  <tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Invoice</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;'><strong>{System.Net.WebUtility.HtmlEncode(invoice.InvoiceNumber)}</strong></td></tr>
  <tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Amount Paid</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;'><strong>{amountPaid:C}</strong></td></tr>
  {surchargeRow}
  <tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Reference</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;font-family:monospace;font-size:12px;'>{System.Net.WebUtility.HtmlEncode(paymentIntentId)}</td></tr>
  <tr><td style='padding:8px;color:#6b7280;'>Balance Due</td><td style='padding:8px;'>{balanceLine}</td></tr>
</table>
<p>{(balanceLeft > 0 ? "A remaining balance is still outstanding on this invoice." : "This invoice is now <strong>fully paid</strong>. No further action is required.")}</p>
<p style='color:#6b7280;font-size:14px;'>Thank you for your business,<br/><strong>{System.Net.WebUtility.HtmlEncode(companyName)}</strong></p>
</div>";

            // The send result is ignored, and nothing is logged for success or failure.
            await _emailService.SendEmailAsync(
                customer.Email, customerName, subject, plainText, body,
                replyToEmail: replyToEmail, replyToName: replyToName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to send online payment receipt for invoice {InvoiceId}", invoice.Id);
        }
    }

    /// <summary>Send the customer or prospect a receipt for a quote deposit payment.</summary>
    public async Task NotifyDepositReceivedAsync(Quote quote, decimal amountPaid, decimal surchargePaid, string? paymentIntentId)
    {
        try
        {
            // Uses the loaded Customer's email when present and falls back to ProspectEmail,
            // including when the Customer navigation is not loaded. Nothing is sent if neither is
            // present.
            var toEmail = quote.Customer?.Email ?? quote.ProspectEmail;
            if (string.IsNullOrWhiteSpace(toEmail)) return;

            // A loaded Customer gets its display name. Otherwise the prospect contact name is
            // used, then "Valued Customer".
            var customerName = quote.Customer is { } customer
                ? GetCustomerDisplayName(customer)
                : !string.IsNullOrWhiteSpace(quote.ProspectContactName) ? quote.ProspectContactName : "Valued Customer";

            var company = await _context.Companies.AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == quote.CompanyId && !c.IsDeleted);
            var companyName = company?.CompanyName ?? "Your Service Provider";

            var (replyToEmail, replyToName) = await GetEmailFromAsync(quote.CompanyId);

            // The deposit due is a percentage of the quote total, rounded to cents. For example, a
            // total of 1000 at DepositPercent 25 gives 250.00.
            var depositDue    = Math.Round(quote.Total * (quote.DepositPercent / 100m), 2);
            // Uses DepositAmountPaid as it stands on the quote passed in, clamped at zero. For
            // example, 250.00 due with 100 paid leaves 150.00, and 300 paid leaves 0.
            var balanceLeft   = Math.Max(0m, depositDue - quote.DepositAmountPaid);
            var subject       = "Deposit Received — Quote " + quote.QuoteNumber;
            var surchargeLine = surchargePaid > 0 ? $"\n  Processing Fee:  {surchargePaid:C}" : string.Empty;
            var plainText     = $"Hi {customerName},\n\nWe have received your deposit. Thank you!\n\n" +
                                $"  Quote:         {quote.QuoteNumber}\n" +
                                $"  Deposit Paid:  {amountPaid:C}{surchargeLine}\n" +
                                $"  Reference:     {paymentIntentId}\n" +
                                $"  Deposit Balance Remaining: {balanceLeft:C}\n\n" +
                                (balanceLeft > 0 ? "A remaining deposit balance is still outstanding." : "Your deposit is fully paid. We will be in touch to schedule your job.") +
                                $"\n\nThank you for your business,\n{companyName}";

            var surchargeRow = surchargePaid > 0
                ? $"<tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Processing Fee</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;'>{surchargePaid:C}</td></tr>"
                : string.Empty;

            var balanceLine = $"<strong style='color:{(balanceLeft > 0 ? "#dc2626" : "#16a34a")};'>{balanceLeft:C}</strong>";
            var body = $@"<div style='font-family:sans-serif;max-width:600px;margin:auto;'>
<h2 style='color:#4f46e5;'>Deposit Received</h2>
<p>Hi {System.Net.WebUtility.HtmlEncode(customerName)},</p>
<p>We have received your deposit. Thank you!</p>
<table style='width:100%;border-collapse:collapse;margin:16px 0;'>
  <tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Quote</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;'><strong>{System.Net.WebUtility.HtmlEncode(quote.QuoteNumber)}</strong></td></tr>
  <tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Deposit Paid</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;'><strong>{amountPaid:C}</strong></td></tr>
  {surchargeRow}
  <tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Reference</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;font-family:monospace;font-size:12px;'>{System.Net.WebUtility.HtmlEncode(paymentIntentId)}</td></tr>
  <tr><td style='padding:8px;color:#6b7280;'>Deposit Remaining</td><td style='padding:8px;'>{balanceLine}</td></tr>
</table>
<p>{(balanceLeft > 0 ? "A remaining deposit balance is still outstanding." : "Your deposit is <strong>fully paid</strong>. We will be in touch to schedule your job.")}</p>
<p style='color:#6b7280;font-size:14px;'>Thank you for your business,<br/><strong>{System.Net.WebUtility.HtmlEncode(companyName)}</strong></p>
</div>";

            // As with the invoice receipt, the result is ignored and no log row is written.
            await _emailService.SendEmailAsync(
                toEmail, customerName, subject, plainText, body,
                replyToEmail: replyToEmail, replyToName: replyToName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to send deposit receipt for quote {QuoteId}", quote.Id);
        }
    }

    /// <summary>Chargeback / dispute notification — always sent to the shop regardless of NotifyByEmail.</summary>
    public async Task NotifyChargebackAlertAsync(Invoice invoice, string disputeId, decimal amount, string reason)
    {
        try
        {
            // Always load via company email preferences so we get the right recipient
            var prefs = await _context.CompanyPreferences
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.CompanyId == invoice.CompanyId && !p.IsDeleted);

            // There is no configuration fallback here. Without a company from-address the alert is
            // dropped silently, with no warning.
            if (prefs is null || string.IsNullOrWhiteSpace(prefs.EmailFromAddress)) return;

            // Reads the same preferences row again, so the reply-to equals the recipient address.
            var (replyToEmail, _) = await GetEmailFromAsync(invoice.CompanyId);

            // The subject and all details are fixed text built from the arguments. No template
            // lookup is involved.
            var subject   = "CHARGEBACK ALERT — Invoice " + invoice.InvoiceNumber + " disputed";
            var plainText = $"A chargeback has been opened on invoice {invoice.InvoiceNumber}.\n\n" +
                            $"  Dispute ID:  {disputeId}\n" +
                            $"  Amount:      {amount:C}\n" +
                            $"  Reason:      {reason}\n" +
                            $"  Invoice #:   {invoice.InvoiceNumber}\n\n" +
                            "Log in to your Stripe Dashboard to respond to this dispute. You typically have 7–21 days to respond.\n\n" +
                            "— Powder Coating Lanlerix Payments";

            var body = $@"<div style='font-family:sans-serif;max-width:600px;margin:auto;'>
<h2 style='color:#dc2626;'>Chargeback Alert</h2>
<p>A chargeback has been opened on invoice <strong>{System.Net.WebUtility.HtmlEncode(invoice.InvoiceNumber)}</strong>.</p>
<table style='width:100%;border-collapse:collapse;margin:16px 0;'>
  <tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Dispute ID</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;font-family:monospace;'>{System.Net.WebUtility.HtmlEncode(disputeId)}</td></tr>
  <tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Amount</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;'><strong style='color:#dc2626;'>{amount:C}</strong></td></tr>
  <tr><td style='padding:8px;border-bottom:1px solid #e5e7eb;color:#6b7280;'>Reason</td><td style='padding:8px;border-bottom:1px solid #e5e7eb;'>{System.Net.WebUtility.HtmlEncode(reason)}</td></tr>
  <tr><td style='padding:8px;color:#6b7280;'>Invoice</td><td style='padding:8px;'>{System.Net.WebUtility.HtmlEncode(invoice.InvoiceNumber)}</td></tr>
</table>
<p><strong>Log in to your Stripe Dashboard to respond to this dispute.</strong> You typically have 7–21 days to respond before it is automatically decided against you.</p>
</div>";

            // The recipient is the company's own from-address, with the display name "Shop Admin".
            // No reply-to name is passed and no log row is written.
            await _emailService.SendEmailAsync(
                prefs.EmailFromAddress, "Shop Admin", subject, plainText, body,
                replyToEmail: replyToEmail);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to send chargeback alert for invoice {InvoiceId}", invoice.Id);
        }
    }

    /// <summary>
    /// A non-commercial customer gets the contact name when it is not empty, then the company name,
    /// then "Valued Customer". A commercial customer tries the company name first, then the contact
    /// name. For example, a commercial customer with a blank CompanyName, ContactFirstName "A" and
    /// a null last name gets "A", because null concatenates as empty and Trim removes the extra
    /// space.
    /// </summary>
    private static string GetCustomerDisplayName(Customer customer)
    {
        if (!customer.IsCommercial)
        {
            var personName = (customer.ContactFirstName + " " + customer.ContactLastName).Trim();
            if (!string.IsNullOrEmpty(personName)) return personName;
        }
        return !string.IsNullOrWhiteSpace(customer.CompanyName)
            ? customer.CompanyName
            : (customer.ContactFirstName + " " + customer.ContactLastName).Trim() is { Length: > 0 } n ? n : "Valued Customer";
    }
}
