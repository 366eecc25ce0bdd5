/*
 * Sends customer, shop and platform-admin notices through INotificationService and
 * IAdminNotificationService for a freshly built shop. It then checks two things: the outgoing
 * SendGrid and Twilio requests read back from app.StandInSentAsync, and the NotificationLog rows
 * written for the shop's company. InitializeAsync stores the BaseUrl platform setting used to
 * build links, and DisposeAsync removes it along with AdminNotificationEmail. Recorded sends pile
 * up across tests, so every lookup filters by a recipient, subject or body text that carries a
 * unique tag. The checks cover subjects, the text and HTML bodies, reply-to addresses,
 * attachments, recipient names and each log's type, status, recipient and error.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;

namespace PowderCoating.Tests;

/// <summary>Customer and shop notifications and platform-admin emails through the SendGrid and Twilio stand-ins.</summary>
[Collection(AppCollection.Name)]
public class NotificationTests(AppFixture app) : IAsyncLifetime
{
    /// <summary>
    /// Kept without the trailing slash that InitializeAsync stores. Expected links such as BaseUrl
    /// + "/quote-approval/..." therefore show that the service joins the setting and the path
    /// without doubling the slash.
    /// </summary>
    private const string BaseUrl = "https://app.shop.test";

    /// <summary>
    /// Desk is the shop's from-address in its preferences, or null when the shop was built without
    /// preferences.
    /// </summary>
    private sealed record Shop(Company Company, string User, Customer Customer, Quote Quote, Job Job, Invoice Invoice, string? Desk);

    public Task InitializeAsync() => SetSettingAsync("BaseUrl", BaseUrl + "/");

    public async Task DisposeAsync()
    {
        await using var db = app.RawContext();
        // Only these two keys are removed, because the admin tests also overwrite
        // AdminNotificationEmail.
        db.PlatformSettings.RemoveRange(db.PlatformSettings.Where(s => s.Key == "BaseUrl" || s.Key == "AdminNotificationEmail"));
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Updates the setting when the key exists and inserts it otherwise, in its own context.
    /// </summary>
    private async Task SetSettingAsync(string key, string value)
    {
        await using var db = app.RawContext();
        var setting = await db.PlatformSettings.FirstOrDefaultAsync(s => s.Key == key);
        if (setting == null) db.PlatformSettings.Add(setting = new PlatformSetting { Key = key });
        setting.Value = value;
        await db.SaveChangesAsync();
    }

    /// <summary>A company with an address, a user, one customer (Pat Doe) and a quote, job and invoice of that customer.</summary>
    private async Task<Shop> ShopAsync(bool preferences = true, Action<Customer>? configure = null, NotificationTemplate? template = null)
    {
        // The eight-character tag makes the company name, the customer email, the document numbers
        // and the approval token unique per shop. The mobile number gets a random five-digit tail.
        var tag = Guid.NewGuid().ToString("N")[..8];
        var company = await TestData.AddCompanyAsync(app, "NTF", c => { c.CompanyName = "Shop " + tag; c.Address = "12 Main St"; c.City = "Springfield"; });
        var user = await TestData.AddUserAsync(app, company);
        await using var db = app.RawContext();
        var customer = new Customer { CompanyId = company.Id, ContactFirstName = "Pat", ContactLastName = "Doe", Email = $"pat-{tag}@customer.example", MobilePhone = $"(555) 01{Random.Shared.Next(10000, 99999)}", NotifyBySms = true };
        // Runs before the customer is saved, so variants such as opted-out, no email or a bad
        // number are stored as configured.
        configure?.Invoke(customer);
        var desk = preferences ? $"desk-{tag}@shop.example" : null;
        // Without preferences the shop has no desk address, which forces the fallback paths.
        if (preferences) db.CompanyPreferences.Add(new CompanyPreferences { CompanyId = company.Id, EmailFromAddress = desk, EmailFromName = "Front Desk" });
        // The template is added to the tracker first, and then its CompanyId is set on the
        // returned entity, so it is saved for this shop.
        if (template != null) db.NotificationTemplates.Add(template).Entity.CompanyId = company.Id;
        db.Customers.Add(customer);
        await db.SaveChangesAsync();
        // The quote, job and invoice are saved in a second pass because they need the customer's
        // Id generated by the first save.
        var quote = new Quote
        {
            CompanyId = company.Id, QuoteNumber = "Q-" + tag, CustomerId = customer.Id, Total = 1234.50m, DepositPercent = 25, DepositAmountPaid = 100,
            ExpirationDate = new DateTime(2031, 5, 1), ApprovalToken = "tok" + tag,
        };
        var job = new Job { CompanyId = company.Id, JobNumber = "J-" + tag, CustomerId = customer.Id, FinalPrice = 480m, DueDate = new DateTime(2031, 6, 2) };
        var invoice = new Invoice { CompanyId = company.Id, InvoiceNumber = "INV-" + tag, CustomerId = customer.Id, Total = 500m, AmountPaid = 200m, DueDate = new DateTime(2031, 7, 3) };
        db.AddRange(quote, job, invoice);
        await db.SaveChangesAsync();
        return new Shop(company, user, customer, quote, job, invoice, desk);
    }

    private static INotificationService Notifier(AsyncServiceScope scope) => scope.ServiceProvider.GetRequiredService<INotificationService>();

    /// <summary>
    /// Keeps the entries whose "service" matches and whose "body" passes the predicate, and returns
    /// only the bodies.
    /// </summary>
    private async Task<List<JsonElement>> SentAsync(string service, Func<JsonElement, bool> match) =>
        (await app.StandInSentAsync()).EnumerateArray()
            .Where(s => s.GetProperty("service").GetString() == service && match(s.GetProperty("body")))
            .Select(s => s.GetProperty("body")).ToList();

    /// <summary>
    /// Matches on the first recipient of the first personalization. A null argument matches only a
    /// mail with no such address.
    /// </summary>
    private Task<List<JsonElement>> MailsToAsync(string? to) => SentAsync("sendgrid", m => To(m, "email") == to);

    /// <summary>
    /// Reads the first recipient's field. The body helpers below assume content[0] is the text part
    /// and content[1] the HTML part.
    /// </summary>
    private static string To(JsonElement mail, string field) => mail.GetProperty("personalizations")[0].GetProperty("to")[0].GetProperty(field).GetString()!;
    private static string Subject(JsonElement mail) => mail.GetProperty("personalizations")[0].GetProperty("subject").GetString()!;
    private static string Text(JsonElement mail) => mail.GetProperty("content")[0].GetProperty("value").GetString()!;
    private static string Html(JsonElement mail) => mail.GetProperty("content")[1].GetProperty("value").GetString()!;

    // An amount as the HTML bodies show it: currency of the current culture, HTML-encoded.
    private static string Money(decimal amount) => System.Net.WebUtility.HtmlEncode(amount.ToString("C"));

    /// <summary>
    /// Makes SendGrid answer 500 while act runs. The reset with status=0 sits in finally, so a
    /// failing act never leaves later tests facing refusals.
    /// </summary>
    private async Task WhileSendGridRefusesAsync(Func<Task> act)
    {
        await app.StandIn.PostAsync("/standin/sendgrid/fail?status=500", null);
        try { await act(); }
        finally { await app.StandIn.PostAsync("/standin/sendgrid/fail?status=0", null); }
    }

    /// <summary>
    /// Ordered by Id, so the list follows the order in which the notices were written.
    /// </summary>
    private async Task<List<NotificationLog>> LogsAsync(Shop shop)
    {
        await using var db = app.RawContext();
        return await db.NotificationLogs.IgnoreQueryFilters().Where(l => l.CompanyId == shop.Company.Id).OrderBy(l => l.Id).ToListAsync();
    }

    [Fact]
    public async Task QuoteSent_ToCustomer_BuiltInTextFilled_WithPdfApprovalLinkFooterAndReplyTo_LoggedSent()
    {
        var shop = await ShopAsync();
        await using var scope = app.RequestScope(shop.User);
        // The two bytes and the file name must come out as the mail's first attachment.
        await Notifier(scope).NotifyQuoteSentAsync(shop.Quote, [7, 7], "Q.pdf");

        var mail = Assert.Single(await MailsToAsync(shop.Customer.Email));
        Assert.Equal($"Your Quote {shop.Quote.QuoteNumber} from {shop.Company.CompanyName}", Subject(mail));
        var html = Html(mail);
        // The greeting uses the contact's first and last names. The amount is formatted as
        // currency and encoded, and the expiration date is written in long form.
        Assert.Contains($"Dear Pat Doe,</p><p>Thank you for your interest. Quote <strong>{shop.Quote.QuoteNumber}</strong> for <strong>{Money(1234.50m)}</strong> valid until May 1, 2031", html);
        Assert.Contains($"href=\"{BaseUrl}/quote-approval/{shop.Quote.ApprovalToken}\"", html);
        // The footer joins the company name, its address and city, and an unsubscribe link built
        // from the customer's UnsubscribeToken.
        Assert.Contains($"{shop.Company.CompanyName} | 12 Main St, Springfield | <a href=\"{BaseUrl}/Unsubscribe/Email/{shop.Customer.UnsubscribeToken}\"", html);
        // The reply-to address is the shop's desk address from its preferences.
        Assert.Equal(shop.Desk, mail.GetProperty("reply_to").GetProperty("email").GetString());
        Assert.Equal("Q.pdf", mail.GetProperty("attachments")[0].GetProperty("filename").GetString());
        var log = Assert.Single(await LogsAsync(shop));
        // The log ties the mail to both the customer and the quote, and it keeps the exact subject
        // that was sent.
        Assert.Equal((NotificationType.QuoteSent, NotificationStatus.Sent, shop.Customer.Id, shop.Quote.Id, Subject(mail)), (log.NotificationType, log.Status, log.CustomerId, log.QuoteId, log.Subject));
    }

    [Fact]
    public async Task QuoteSent_ToProspect_CompanyTemplate_NoUnsubscribeLink_LogWithoutCustomer()
    {
        // An active company template replaces the built-in text. {{QUOTENUMBER}} is filled
        // although it is written in capitals, so placeholder matching ignores case.
        var shop = await ShopAsync(template: new NotificationTemplate
        {
            NotificationType = NotificationType.QuoteSent, Channel = NotificationChannel.Email, IsActive = true,
            Subject = "Quote {{QUOTENUMBER}} for {{customerName}}", Body = "<p>Hi {{customerName}}, see {{approvalUrl}}</p>",
        });
        var prospect = $"buyer-{Guid.NewGuid():N}@prospect.example";
        // These changes are made only in memory and never saved: the service works from the quote
        // object it is given. With no customer, the prospect email is the recipient and the
        // prospect company name fills customerName.
        shop.Quote.CustomerId = null;
        shop.Quote.ProspectEmail = prospect;
        shop.Quote.ProspectCompanyName = "Acme & Sons";
        await using var scope = app.RequestScope(shop.User);
        await Notifier(scope).NotifyQuoteSentAsync(shop.Quote);

        var mail = Assert.Single(await MailsToAsync(prospect));
        Assert.Equal($"Quote {shop.Quote.QuoteNumber} for Acme & Sons", Subject(mail));
        // The ampersand stays raw in the subject but is encoded in the HTML body.
        Assert.StartsWith($"<p>Hi Acme &amp; Sons, see {BaseUrl}/quote-approval/{shop.Quote.ApprovalToken}</p>", Html(mail));
        Assert.DoesNotContain("Unsubscribe", Html(mail));
        var log = Assert.Single(await LogsAsync(shop));
        // The log has no customer and records the prospect's address as the recipient.
        Assert.Equal((NotificationStatus.Sent, null, prospect), (log.Status, log.CustomerId, log.Recipient));
    }

    [Fact]
    public async Task QuoteApproved_SentToCustomer_ProspectQuoteSendsNothing()
    {
        var shop = await ShopAsync();
        await using var scope = app.RequestScope(shop.User);
        var notify = Notifier(scope);
        await notify.NotifyQuoteApprovedAsync(shop.Quote);
        // Once the customer id is removed, the approval notice goes nowhere and writes no log, so
        // exactly one mail and one log remain.
        shop.Quote.CustomerId = null;
        await notify.NotifyQuoteApprovedAsync(shop.Quote);

        var mail = Assert.Single(await MailsToAsync(shop.Customer.Email));
        Assert.Equal($"Quote {shop.Quote.QuoteNumber} Approved — {shop.Company.CompanyName}", Subject(mail));
        Assert.Equal(NotificationType.QuoteApproved, Assert.Single(await LogsAsync(shop)).NotificationType);
    }

    [Fact]
    public async Task JobEmails_StatusUpdate_ReadyForPickupByCode_AndCompleted()
    {
        var shop = await ShopAsync();
        await using var scope = app.RequestScope(shop.User);
        var notify = Notifier(scope);
        // The READY_FOR_PICKUP status code picks the pickup subject whatever display name is
        // passed. Other codes get the generic update, which shows the display name and the job's
        // due date.
        await notify.NotifyJobStatusChangedAsync(shop.Job, "IN_OVEN", "In the Oven");
        await notify.NotifyJobStatusChangedAsync(shop.Job, "READY_FOR_PICKUP", "Ready");
        await notify.NotifyJobCompletedAsync(shop.Job);

        var mails = await MailsToAsync(shop.Customer.Email);
        var (job, co) = (shop.Job.JobNumber, shop.Company.CompanyName);
        Assert.Equal([$"Job {job} Status Update — {co}", $"Job {job} Ready for Pickup — {co}", $"Job {job} Complete — {co}"], mails.Select(Subject));
        Assert.Contains("status is now: <strong>In the Oven</strong>. Expected completion: June 2, 2031.</p>", Html(mails[0]));
        // The completion mail states the job's FinalPrice.
        Assert.Contains($"Final price: <strong>{Money(480m)}</strong>", Html(mails[2]));
        Assert.Equal([NotificationType.JobStatusChanged, NotificationType.JobReadyForPickup, NotificationType.JobCompleted],
            (await LogsAsync(shop)).Select(l => l.NotificationType));
    }

    [Fact]
    public async Task InvoiceSent_WithPdfAndPayOnlineLink()
    {
        var shop = await ShopAsync();
        await using var scope = app.RequestScope(shop.User);
        // The pay link's ampersand is encoded inside the HTML href but stays raw at the end of the
        // text body.
        await Notifier(scope).NotifyInvoiceSentAsync(shop.Invoice, [1], "INV.pdf", "https://pay.test/i?a=1&b=2");

        var mail = Assert.Single(await MailsToAsync(shop.Customer.Email));
        Assert.Equal($"Invoice {shop.Invoice.InvoiceNumber} from {shop.Company.CompanyName}", Subject(mail));
        Assert.Contains($"for <strong>{Money(500m)}</strong> attached. Payment is due by July 3, 2031.</p>", Html(mail));
        Assert.Contains("<a href=\"https://pay.test/i?a=1&amp;b=2\"", Html(mail));
        Assert.EndsWith("Pay online: https://pay.test/i?a=1&b=2", Text(mail));
        Assert.Equal("INV.pdf", mail.GetProperty("attachments")[0].GetProperty("filename").GetString());
        var log = Assert.Single(await LogsAsync(shop));
        Assert.Equal((NotificationType.InvoiceSent, NotificationStatus.Sent, shop.Invoice.Id), (log.NotificationType, log.Status, log.InvoiceId));
    }

    [Fact]
    public async Task PaymentReceived_ShowsRemainingBalanceOrPaidInFull()
    {
        var shop = await ShopAsync();
        await using var scope = app.RequestScope(shop.User);
        var notify = Notifier(scope);
        // The remaining balance comes from the invoice, not the payment: Total 500 less AmountPaid
        // 200 gives 300. After AmountPaid is raised to 500, the second mail says paid in full
        // instead.
        await notify.NotifyPaymentReceivedAsync(shop.Invoice, new Payment { Amount = 200m, PaymentDate = new DateTime(2031, 7, 10) });
        shop.Invoice.AmountPaid = 500m;
        await notify.NotifyPaymentReceivedAsync(shop.Invoice, new Payment { Amount = 300m, PaymentDate = new DateTime(2031, 7, 11) });

        var mails = await MailsToAsync(shop.Customer.Email);
        Assert.Equal($"Payment Received — Invoice {shop.Invoice.InvoiceNumber}", Subject(mails[0]));
        Assert.Contains($"payment of <strong>{Money(200m)}</strong> on July 10, 2031 for invoice <strong>{shop.Invoice.InvoiceNumber}</strong>. Remaining balance: {Money(300m)}.</p>", Html(mails[0]));
        Assert.Contains("</strong>. Your account is paid in full.</p>", Html(mails[1]));
        Assert.Equal(2, (await LogsAsync(shop)).Count(l => l.NotificationType == NotificationType.PaymentReceived && l.Status == NotificationStatus.Sent));
    }

    [Fact]
    public async Task PaymentReminder_ShowsDueDateDaysOverdueAndBalance()
    {
        var shop = await ShopAsync();
        await using var scope = app.RequestScope(shop.User);
        // The days overdue are supplied by the caller. The outstanding amount is again 500 - 200 =
        // 300.
        await Notifier(scope).NotifyPaymentReminderAsync(shop.Invoice, 12);

        var mail = Assert.Single(await MailsToAsync(shop.Customer.Email));
        Assert.Equal($"Payment Reminder — Invoice {shop.Invoice.InvoiceNumber} (12 days overdue)", Subject(mail));
        Assert.Contains("was due on <strong>July 3, 2031</strong> and is now <strong>12 days overdue</strong>", Html(mail));
        Assert.Contains($"Outstanding balance: <strong>{Money(300m)}</strong>", Html(mail));
        Assert.Equal(NotificationType.PaymentReminder, Assert.Single(await LogsAsync(shop)).NotificationType);
    }

    [Fact]
    public async Task OptedOutCustomer_GetsSkippedLogsAndNoEmail_CustomerWithoutEmailGetsNothing()
    {
        // An opted-out customer gets no mail, but every notice is logged as Skipped with the
        // customer's email as recipient. A customer without an email gets neither a mail nor a
        // log.
        var optedOut = await ShopAsync(configure: c => c.NotifyByEmail = false);
        var noEmail = await ShopAsync(configure: c => c.Email = null);
        foreach (var shop in new[] { optedOut, noEmail })
        {
            await using var scope = app.RequestScope(shop.User);
            var notify = Notifier(scope);
            await notify.NotifyQuoteSentAsync(shop.Quote);
            await notify.NotifyJobStatusChangedAsync(shop.Job, "READY_FOR_PICKUP", "Ready");
            await notify.NotifyJobCompletedAsync(shop.Job);
            await notify.NotifyPaymentReminderAsync(shop.Invoice, 3);
        }

        Assert.Empty(await MailsToAsync(optedOut.Customer.Email));
        var logs = await LogsAsync(optedOut);
        Assert.Equal([NotificationType.QuoteSent, NotificationType.JobReadyForPickup, NotificationType.JobCompleted, NotificationType.PaymentReminder], logs.Select(l => l.NotificationType));
        Assert.All(logs, l => Assert.Equal((NotificationStatus.Skipped, optedOut.Customer.Email), (l.Status, l.Recipient)));
        Assert.Empty(await LogsAsync(noEmail));
    }

    [Fact]
    public async Task RefusedSend_IsLoggedFailedWithTheError()
    {
        var shop = await ShopAsync();
        // A refused send is recorded as a Failed log whose error starts with the provider's
        // status.
        await WhileSendGridRefusesAsync(async () =>
        {
            await using var scope = app.RequestScope(shop.User);
            await Notifier(scope).NotifyJobCompletedAsync(shop.Job);
        });

        var log = Assert.Single(await LogsAsync(shop));
        Assert.Equal(NotificationStatus.Failed, log.Status);
        Assert.StartsWith("SendGrid returned 500", log.ErrorMessage);
    }

    [Fact]
    public async Task QuoteResponseAlert_ToShopDesk_ElseToPlatformSender()
    {
        var shop = await ShopAsync();
        var bare = await ShopAsync(preferences: false);
        await using (var scope = app.RequestScope(shop.User))
            await Notifier(scope).NotifyQuoteActedByCustomerAsync(shop.Quote, false, "Too <b>pricey</b>");
        await using (var scope = app.RequestScope(bare.User))
            await Notifier(scope).NotifyQuoteActedByCustomerAsync(bare.Quote, true, "ignored");

        var mail = Assert.Single(await MailsToAsync(shop.Desk));
        Assert.Equal($"Customer Response: Quote {shop.Quote.QuoteNumber} — {shop.Company.CompanyName}", Subject(mail));
        // The response is shown as DECLINED or APPROVED, and a shop alert carries no unsubscribe
        // link.
        Assert.Contains("<strong>Customer:</strong> Pat Doe<br/><strong>Response:</strong> DECLINED</p>", Html(mail));
        Assert.Contains("Reason for declining:</strong><br/>Too &lt;b&gt;pricey&lt;/b&gt;</p>", Html(mail));
        Assert.DoesNotContain("Unsubscribe", Html(mail));
        var log = Assert.Single(await LogsAsync(shop));
        Assert.Equal((NotificationType.QuoteActedByCustomer, NotificationStatus.Sent, shop.Desk), (log.NotificationType, log.Status, log.Recipient));

        // The shop without preferences falls back to the configured platform sender. That mailbox
        // also gets other shops' alerts, so the mail is picked out by its quote number.
        var fallback = Assert.Single(await MailsToAsync("noreply@shop.example"), m => Subject(m).Contains(bare.Quote.QuoteNumber));
        Assert.Contains("<strong>Response:</strong> APPROVED</p><p>Log in", Html(fallback));
    }

    [Fact]
    public async Task QuoteResponseAlert_NoShopAddressAnywhere_SendsAndLogsNothing()
    {
        var bare = await ShopAsync(preferences: false);
        // A derived host clears SendGrid:FromEmail, so the bare shop has no desk and no sender
        // fallback. Its scope comes straight from that host's services.
        await using (var noSender = app.WithWebHostBuilder(b => b.UseSetting("SendGrid:FromEmail", "")))
        await using (var scope = noSender.Services.CreateAsyncScope())
            await Notifier(scope).NotifyQuoteActedByCustomerAsync(bare.Quote, true, null);

        Assert.Empty(await SentAsync("sendgrid", m => Subject(m).Contains(bare.Quote.QuoteNumber)));
        Assert.Empty(await LogsAsync(bare));
    }

    [Fact]
    public async Task Receipts_OnlinePaymentAndDeposit_ShowFeeReferenceAndBalance_WithoutLog()
    {
        var shop = await ShopAsync();
        // The deposit receipt is given the quote with its Customer navigation set in memory.
        shop.Quote.Customer = shop.Customer;
        await using (var scope = app.RequestScope(shop.User))
        {
            var notify = Notifier(scope);
            await notify.NotifyOnlinePaymentReceivedAsync(shop.Invoice, 200m, 5.80m, "pi_online");
            await notify.NotifyDepositReceivedAsync(shop.Quote, 100m, 0m, "pi_deposit");
        }

        var mails = await MailsToAsync(shop.Customer.Email);
        Assert.Equal([$"Payment Received — Invoice {shop.Invoice.InvoiceNumber}", $"Deposit Received — Quote {shop.Quote.QuoteNumber}"], mails.Select(Subject));
        // The text receipt lines up padded labels with amounts in the current culture's currency.
        // The balance due is the invoice's 500 less the 200 AmountPaid it already holds.
        Assert.Contains($"Amount Paid:   {200m:C}\n  Processing Fee:  {5.80m:C}\n  Reference:     pi_online\n  Balance Due:   {300m:C}", Text(mails[0]));
        // 25 % of 1234.50 is 308.625, rounded to even 308.62, less 100 paid.
        Assert.Contains($"Deposit Balance Remaining: {208.62m:C}", Text(mails[1]));
        // Neither receipt writes a notification log.
        Assert.Empty(await LogsAsync(shop));
    }

    [Fact]
    public async Task ChargebackAlert_ToShopDesk_NoPreferencesSendsNothing()
    {
        var shop = await ShopAsync();
        var bare = await ShopAsync(preferences: false);
        foreach (var s in new[] { shop, bare })
        {
            await using var scope = app.RequestScope(s.User);
            // The chargeback alert goes only to a desk address. Unlike the quote response alert,
            // it has no sender fallback, so the bare shop sends nothing.
            await Notifier(scope).NotifyChargebackAlertAsync(s.Invoice, "dp_" + s.Invoice.InvoiceNumber, 300m, "fraudulent");
        }

        var mail = Assert.Single(await MailsToAsync(shop.Desk));
        Assert.Equal($"CHARGEBACK ALERT — Invoice {shop.Invoice.InvoiceNumber} disputed", Subject(mail));
        // The alert is addressed to the recipient name "Shop Admin".
        Assert.Equal("Shop Admin", To(mail, "name"));
        Assert.Contains($"Dispute ID:  dp_{shop.Invoice.InvoiceNumber}\n  Amount:      {300m:C}\n  Reason:      fraudulent", Text(mail));
        Assert.Empty(await SentAsync("sendgrid", m => Subject(m).Contains(bare.Invoice.InvoiceNumber)));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task SmsConsent_SendsCompanyTemplateElseBuiltInEnrolmentText_LoggedSent(bool companyTemplate)
    {
        // One run uses an active company SMS template with companyName and customerName
        // placeholders. The other has no template and gets the built-in enrolment text.
        var shop = await ShopAsync(template: companyTemplate
            ? new NotificationTemplate { NotificationType = NotificationType.SmsConsentConfirmation, Channel = NotificationChannel.Sms, IsActive = true, Body = "{{companyName}}: hi {{customerName}}, texts are on. STOP ends them." }
            : null);
        await using (var scope = app.RequestScope(shop.User))
            await Notifier(scope).NotifySmsConsentGrantedAsync(shop.Customer);

        var co = shop.Company.CompanyName;
        var expected = companyTemplate
            ? $"{co}: hi Pat Doe, texts are on. STOP ends them."
            : $"{co}: You're now enrolled for SMS job & pickup updates. Reply STOP at any time to opt out. Msg & data rates may apply.";
        // Texts are picked out by the tag-unique company name and colon at the start of the body.
        // Exactly one must match the expected text.
        Assert.Equal([expected], (await SentAsync("twilio", b => b.GetProperty("Body").GetString()!.StartsWith(co + ":"))).Select(b => b.GetProperty("Body").GetString()));
        var log = Assert.Single(await LogsAsync(shop));
        // The SMS log stores the full message text and links the customer.
        Assert.Equal((NotificationChannel.Sms, NotificationType.SmsConsentConfirmation, NotificationStatus.Sent, expected, shop.Customer.Id),
            (log.Channel, log.NotificationType, log.Status, log.Message, log.CustomerId));
    }

    [Fact]
    public async Task SmsConsent_OptedOutOrNoMobileSendsNothing_UnsendableNumberLoggedFailed()
    {
        // Opted-out and no-mobile customers are skipped without a log. A number the service cannot
        // send to is logged as Failed, with the raw number as recipient.
        var optedOut = await ShopAsync(configure: c => c.NotifyBySms = false);
        var noMobile = await ShopAsync(configure: c => c.MobilePhone = null);
        var badNumber = await ShopAsync(configure: c => c.MobilePhone = "12345");
        foreach (var shop in new[] { optedOut, noMobile, badNumber })
        {
            await using var scope = app.RequestScope(shop.User);
            await Notifier(scope).NotifySmsConsentGrantedAsync(shop.Customer);
        }

        Assert.Empty(await LogsAsync(optedOut));
        Assert.Empty(await LogsAsync(noMobile));
        var log = Assert.Single(await LogsAsync(badNumber));
        Assert.Equal((NotificationStatus.Failed, "Invalid phone number", "12345"), (log.Status, log.ErrorMessage, log.Recipient));
        Assert.Empty(await SentAsync("twilio", b => b.GetProperty("Body").GetString()!.StartsWith(optedOut.Company.CompanyName + ":")));
    }

    [Fact]
    public async Task AdminEmails_EachNoticeGoesToEachConfiguredAddress()
    {
        var tag = Guid.NewGuid().ToString("N")[..8];
        string first = $"ops-{tag}@admin.example", second = $"owner-{tag}@admin.example";
        // The setting is a comma-separated list with stray spaces and one entry without an @. The
        // expected mails show that entries are trimmed, the entry without an @ is dropped, and
        // both valid addresses get every notice.
        await SetSettingAsync("AdminNotificationEmail", $"{first}, not-an-address ,{second}");
        // A null email gives a scope with no signed-in shop user, since admin notices belong to no
        // company.
        await using (var scope = app.RequestScope(null))
        {
            var admin = scope.ServiceProvider.GetRequiredService<IAdminNotificationService>();
            await admin.NotifyNewCompanyRegisteredAsync(41, "Acme " + tag, "Pro", "Ann Lee", "ann@acme.example");
            await admin.NotifyBugReportSubmittedAsync(7, "Crash " + tag, "It broke", "High", "Ann Lee", "Acme");
            await admin.NotifyCompanyExpiredAsync(41, "Acme " + tag, "ann@acme.example", new DateTime(2031, 1, 2));
            await admin.NotifyCompanyGracePeriodAsync(41, "Acme " + tag, "ann@acme.example", new DateTime(2031, 1, 9));
        }

        string[] subjects = [$"[New Signup] Acme {tag}", $"[Bug Report] Crash {tag}", $"[Subscription Expired] Acme {tag}", $"[Grace Period Started] Acme {tag}"];
        foreach (var to in new[] { first, second })
        {
            var mails = await MailsToAsync(to);
            // Each address receives the four notices in the order they were raised.
            Assert.Equal(subjects, mails.Select(Subject));
            Assert.All(mails, m => Assert.Equal("LORVARA Admin", To(m, "name")));
        }
    }

    [Fact]
    public async Task AdminEmails_NoAddressSendsNothing_ARefusedSendDoesNotStopTheNext()
    {
        var tag = Guid.NewGuid().ToString("N")[..8];
        // Only an entry without an @ is left, so there is no valid address and nothing may be
        // sent.
        await SetSettingAsync("AdminNotificationEmail", "admin-without-at-sign");
        await using (var scope = app.RequestScope(null))
            await scope.ServiceProvider.GetRequiredService<IAdminNotificationService>().NotifyNewCompanyRegisteredAsync(1, "Quiet " + tag, "Pro", "A", "a@a.example");
        Assert.Empty(await SentAsync("sendgrid", m => Subject(m).Contains(tag)));

        await SetSettingAsync("AdminNotificationEmail", $"one-{tag}@admin.example,two-{tag}@admin.example");
        // Both addresses must still be tried while SendGrid refuses: a failure on the first does
        // not stop the second.
        await WhileSendGridRefusesAsync(async () =>
        {
            await using var scope = app.RequestScope(null);
            await scope.ServiceProvider.GetRequiredService<IAdminNotificationService>().NotifyCompanyExpiredAsync(1, "Lapsed " + tag, "a@a.example", DateTime.UtcNow);
        });
        // Raw entries are read here instead of bodies, because only the entry carries the response
        // status of each attempt.
        var attempts = (await app.StandInSentAsync()).EnumerateArray()
            .Where(s => s.GetProperty("service").GetString() == "sendgrid" && Subject(s.GetProperty("body")).Contains("Lapsed " + tag)).ToList();
        Assert.Equal(2, attempts.Count);
        Assert.All(attempts, a => Assert.Equal(500, a.GetProperty("status").GetInt32()));
    }
}
