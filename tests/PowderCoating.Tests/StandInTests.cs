using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Application.Interfaces;

namespace PowderCoating.Tests;

/// <summary>One email (SendGrid) and one SMS (Twilio) through the stand-ins; the AI help reply is tested in AiServicesTests.</summary>
[Collection(AppCollection.Name)]
public class StandInTests(AppFixture app)
{
    /// <summary>
    /// Keeps only entries whose "service" equals the given name and whose "body" passes the match,
    /// so zero, one or many results can come back and callers assert the count themselves.
    /// </summary>
    private async Task<List<JsonElement>> SentAsync(string service, Func<JsonElement, bool> match) =>
        (await app.StandInSentAsync()).EnumerateArray()
            .Where(s => s.GetProperty("service").GetString() == service && match(s.GetProperty("body")))
            .ToList();

    [Fact]
    public async Task Email_GoesToSendGridWithSenderReplyToAndAttachment()
    {
        // The GUID makes the address unique, so the later Single lookup by recipient cannot pick
        // up another test's email.
        var to = $"mail-{Guid.NewGuid():N}@customer.example";
        await using var scope = app.RequestScope();
        var email = scope.ServiceProvider.GetRequiredService<IEmailService>();

        var result = await email.SendEmailAsync(to, "Pat Doe", "Your quote", "plain text", "<p>html</p>",
            [1, 2, 3], "quote.pdf", "application/pdf", "desk@shop.example", "Front Desk");

        // A successful send returns the tuple (true, null), with no error text.
        Assert.Equal((true, (string?)null), result);
        // Assert.Single both finds the request and proves the service made exactly one SendGrid
        // call for this recipient.
        var body = Assert.Single(await SentAsync("sendgrid",
            b => b.GetProperty("personalizations")[0].GetProperty("to")[0].GetProperty("email").GetString() == to)).GetProperty("body");
        Assert.Equal("Your quote", body.GetProperty("personalizations")[0].GetProperty("subject").GetString());
        Assert.Equal("noreply@shop.example", body.GetProperty("from").GetProperty("email").GetString());
        Assert.Equal("desk@shop.example", body.GetProperty("reply_to").GetProperty("email").GetString());
        var attachment = body.GetProperty("attachments")[0];
        Assert.Equal("quote.pdf", attachment.GetProperty("filename").GetString());
        // The attachment bytes travel base64-encoded, so bytes [1, 2, 3] must arrive as
        // Convert.ToBase64String of the same array.
        Assert.Equal(Convert.ToBase64String([1, 2, 3]), attachment.GetProperty("content").GetString());
        // Order matters: the plain-text part must come before the HTML part in the content array.
        Assert.Equal(["plain text", "<p>html</p>"], body.GetProperty("content").EnumerateArray().Select(c => c.GetProperty("value").GetString()));
    }

    [Fact]
    public async Task Sms_GoesToTwilioInE164()
    {
        var text = $"Job ready {Guid.NewGuid():N}";
        await using var scope = app.RequestScope();
        var sms = scope.ServiceProvider.GetRequiredService<ISmsService>();

        // The number is given in local format with punctuation.
        Assert.Equal((true, (string?)null), await sms.SendSmsAsync("(555) 010-7788", text));

        var form = Assert.Single(await SentAsync("twilio", b => b.GetProperty("Body").GetString() == text)).GetProperty("body");
        // "(555) 010-7788" keeps its ten digits, 5550107788, and is sent with +1 in front as
        // +15550107788.
        Assert.Equal("+15550107788", form.GetProperty("To").GetString());
        Assert.Equal("+15550100100", form.GetProperty("From").GetString());
    }

    [Fact]
    public async Task Sms_UnparseableNumberOrBlankTwilioSettings_FailWithoutSending()
    {
        var text = $"Not sent {Guid.NewGuid():N}";
        await using (var scope = app.RequestScope())
        {
            var sms = scope.ServiceProvider.GetRequiredService<ISmsService>();
            // "12345" cannot be read as a phone number, so the call returns the error without
            // reaching Twilio.
            Assert.Equal((false, "Invalid phone number"), await sms.SendSmsAsync("12345", text));
        }

        // A second host built with an empty Twilio:AccountSid shows that missing settings return
        // "Twilio not configured" even for a valid ten-digit number.
        await using (var blank = app.WithWebHostBuilder(b => b.UseSetting("Twilio:AccountSid", "")))
        await using (var scope = blank.Services.CreateAsyncScope())
        {
            var sms = scope.ServiceProvider.GetRequiredService<ISmsService>();
            Assert.Equal((false, "Twilio not configured"), await sms.SendSmsAsync("5550107788", text));
        }

        // Neither refused call may leave a Twilio request behind.
        Assert.Empty(await SentAsync("twilio", b => b.GetProperty("Body").GetString() == text));
    }
}
