/*
 * Sends text messages through Twilio and reports each outcome as a success flag and error text
 * rather than throwing. SendSmsAsync checks the Twilio settings, normalizes the recipient with
 * NormalizePhone, and calls Twilio only when both pass. Each early exit logs a warning and returns
 * its own message.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.Interfaces;
using Twilio;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;

namespace PowderCoating.Infrastructure.Services;

public class SmsService : ISmsService
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<SmsService> _logger;

    public SmsService(IConfiguration configuration, ILogger<SmsService> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public async Task<(bool Success, string? Error)> SendSmsAsync(string toPhone, string message)
    {
        var accountSid = _configuration["Twilio:AccountSid"];
        var authToken = _configuration["Twilio:AuthToken"];
        var fromNumber = _configuration["Twilio:FromNumber"];

        // A setting counts as unconfigured if it is blank, if the SID or token starts with
        // "your-", or if the sender number contains the run of X's. In any of these cases no
        // network call is attempted.
        if (string.IsNullOrWhiteSpace(accountSid) || accountSid.StartsWith("your-")
            || string.IsNullOrWhiteSpace(authToken) || authToken.StartsWith("your-")
            || string.IsNullOrWhiteSpace(fromNumber) || fromNumber.Contains("XXXXXXXXXX"))
        {
            _logger.LogWarning("Twilio is not configured. SMS to {ToPhone} skipped.", toPhone);
            return (false, "Twilio not configured");
        }

        var normalizedPhone = NormalizePhone(toPhone);
        if (string.IsNullOrEmpty(normalizedPhone))
        {
            _logger.LogWarning("Invalid phone number: {ToPhone}", toPhone);
            return (false, "Invalid phone number");
        }

        try
        {
            // Init runs on every send, so the credentials read from configuration during this call
            // are the ones used.
            TwilioClient.Init(accountSid, authToken);
            var result = await MessageResource.CreateAsync(
                to: new PhoneNumber(normalizedPhone),
                from: new PhoneNumber(fromNumber),
                body: message);

            _logger.LogInformation("SMS sent to {ToPhone}: SID={Sid}", normalizedPhone, result.Sid);
            return (true, null);
        }
        catch (Exception ex)
        {
            // Any exception is caught here, not only Twilio's, and its message becomes the
            // returned error.
            _logger.LogError(ex, "Exception sending SMS to {ToPhone}", normalizedPhone);
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Normalizes a phone number to E.164 format.
    /// US numbers: (555) 010-0199 → +15550100199
    /// </summary>
    private static string? NormalizePhone(string phone)
    {
        // Returns null for blank input or for any digit pattern not matched below, such as a
        // nine-digit number. For example, "+44 20 7946 0958" keeps its 12 digits and becomes
        // +442079460958.
        if (string.IsNullOrWhiteSpace(phone)) return null;

        // Keep only the digits
        var digits = new string(phone.Where(char.IsDigit).ToArray());

        // US number with leading country code 1
        if (digits.Length == 11 && digits[0] == '1')
            return "+" + digits;

        // Ten digits without a leading + are a US number; with one they are already international.
        if (digits.Length == 10 && !phone.StartsWith("+"))
            return "+1" + digits;

        // International with country code already — just prepend +
        if (phone.StartsWith("+") && digits.Length >= 10)
            return "+" + digits;

        return null; // Not a recognizable phone number
    }
}
