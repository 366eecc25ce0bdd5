/*
 * Sends accounting data to the Anthropic Messages API and turns the model's JSON replies into the
 * application's result objects. There are six features: receipt or invoice scanning,
 * overdue-invoice email drafts, expense account suggestions, monthly financial summaries, cash
 * flow forecasts and bill anomaly checks. Each public method first checks for an API key, then
 * builds a system prompt that states a JSON schema and a user text from the request. It sends them
 * through SendAsync, or over raw HTTP for PDFs, strips code fences from the first text reply and
 * deserializes it with the shared JsonOpts. It then maps the result and normalizes enumerated
 * strings. Exceptions raised after the key check are logged and returned as Success = false
 * results.
 */
using Anthropic.SDK;
using Anthropic.SDK.Messaging;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.DTOs.AI;
using PowderCoating.Application.Interfaces;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Each instance holds only its configuration and logger. Concurrent calls share nothing except the
/// static JsonOpts and _http, and every SDK call builds its own AnthropicClient.
/// </summary>
public class AccountingAiService : IAccountingAiService
{
    /// <summary>
    /// Case-insensitive matching lets the camelCase keys that the prompts ask for bind to the
    /// PascalCase properties of the response types.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// Static and shared by all instances, so sockets are reused across requests; its 30-second
    /// timeout applies only to the raw PDF call.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Read at call time rather than in the constructor, for both the API key and the optional base
    /// URL used by the PDF path.
    /// </summary>
    private readonly IConfiguration _config;
    /// <summary>
    /// Written to only from the catch blocks, so a successful call logs nothing.
    /// </summary>
    private readonly ILogger<AccountingAiService> _logger;

    /// <summary>
    /// This single model ID is used by every call, including the raw HTTP PDF path.
    /// </summary>
    private const string Model = "claude-sonnet-4-6";

    /// <summary>
    /// Only stores its dependencies. A missing key is not detected here but on each call, through
    /// GetApiKey.
    /// </summary>
    public AccountingAiService(IConfiguration config, ILogger<AccountingAiService> logger)
    {
        _config = config;
        _logger = logger;
    }

    private string? GetApiKey()
    {
        // The colon-separated path reads nested configuration sections, for example AI → Anthropic
        // → ApiKey in a JSON settings file. The "your-" test is case-sensitive, so only the
        // lowercase prefix counts as unconfigured.
        var key = _config["AI:Anthropic:ApiKey"];
        // A blank key or one beginning "your-" counts as unconfigured, so each public method
        // returns a failure result before any network call is made.
        return string.IsNullOrWhiteSpace(key) || key.StartsWith("your-") ? null : key;
    }

    /// <summary>
    /// The model may wrap its JSON in a Markdown code fence despite the prompt. When the text opens
    /// with a fence, everything up to the first newline is dropped, which also drops a language tag
    /// such as "json", and a trailing fence is cut off. If the fenced text has no newline, only the
    /// closing fence is removed and the opening backticks stay, so deserialization fails.
    /// </summary>
    private static string StripJsonFences(string text)
    {
        // Trimming first lets a fence preceded by whitespace still be detected.
        text = text.Trim();
        // Only a fence at the very start is handled. A reply with prose before the fence is
        // returned unchanged and fails to deserialize.
        if (text.StartsWith("```"))
        {
            // Remove opening fence (e.g. ```json or just ``` at start)
            var firstNewline = text.IndexOf('\n');
            // Worked example: "```json\n{\"a\":1}\n```" becomes "{\"a\":1}\n```" here, then
            // "{\"a\":1}\n" after the closing cut, and "{\"a\":1}" after the final trim.
            if (firstNewline >= 0) text = text[(firstNewline + 1)..];
            // Remove closing fence
            if (text.EndsWith("```")) text = text[..^3];
        }
        // The second trim removes the newline that usually sits before the closing fence.
        return text.Trim();
    }

    /// <summary>
    /// Every SDK-based call in the class goes through this helper, so the timeout lives in one
    /// place while each caller keeps its own handling for cancellation.
    /// </summary>
    private static async Task<MessageResponse> SendAsync(AnthropicClient client, MessageParameters parameters)
    {
        // The 60-second limit is per call, not per method; every SDK-based operation goes through
        // here, so the timeout messages logged in the callers assume this value.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        // The using declaration disposes the token source only after this awaited call finishes,
        // so the timer stays active for the whole request.
        return await client.Messages.GetClaudeMessageAsync(parameters, cts.Token);
    }

    /// <summary>
    /// Sends a PDF as a base64 "document" block straight to the Messages endpoint over HTTP,
    /// bypassing AnthropicClient. The file goes before the instruction text in the same user turn,
    /// the same order the image path uses.
    /// </summary>
    private async Task<string> ScanWithRawHttpAsync(string apiKey, string systemPrompt, string userText, byte[] fileData, string mediaType)
    {
        // The anonymous object is serialized with default options, so names such as max_tokens and
        // media_type go out exactly as written, in the API's snake_case wire format. The
        // 1024-token cap matches the image path.
        var body = JsonSerializer.Serialize(new
        {
            model = Model,
            max_tokens = 1024,
            system = systemPrompt,
            messages = new[]
            {
                new {
                    // Content is typed object[] so that the two different anonymous block shapes
                    // can share one array.
                    role = "user",
                    content = new object[]
                    {
                        new { type = "document", source = new { type = "base64", media_type = mediaType, data = Convert.ToBase64String(fileData) } },
                        new { type = "text", text = userText }
                    }
                }
            }
        });

        // The endpoint can be redirected through configuration. A missing or blank value falls
        // back to the public API host.
        var baseUrl = _config["AI:Anthropic:BaseUrl"];
        if (string.IsNullOrWhiteSpace(baseUrl)) baseUrl = "https://api.anthropic.com";
        // TrimEnd removes a trailing slash from the configured base, so the path always joins with
        // a single slash.
        using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl.TrimEnd('/') + "/v1/messages");
        // Headers are set on each request rather than on the shared client's defaults, because
        // _http is static and used by every instance.
        request.Headers.Add("x-api-key", apiKey);
        // The Messages endpoint requires a fixed API version header when it is called without the
        // SDK.
        request.Headers.Add("anthropic-version", "2023-06-01");
        // The JSON body is sent as UTF-8 with an application/json content type.
        request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        // The shared client times out after 30 seconds and no token is passed, so a slow PDF scan
        // fails sooner than image scans do. HttpClient reports its own timeout as
        // TaskCanceledException, which the caller's OperationCanceledException handler catches, so
        // its "60 seconds" log line does not match this path.
        using var response = await _http.SendAsync(request);
        // The whole body is read into memory and parsed. The extracted string does not depend on
        // the document, so disposing it on return is fine.
        using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        // The reply's first content block is assumed to be text; an error body without "content",
        // or a first block of another type, throws here and lands in the caller's generic catch.
        // The HTTP status is never checked, so a non-success reply fails only when this lookup
        // fails.
        return doc.RootElement.GetProperty("content")[0].GetProperty("text").GetString() ?? "";
    }

    /// <summary>
    /// Any failure is returned as Success = false with a user-facing message rather than thrown;
    /// the exception detail goes only to the log.
    /// </summary>
    public async Task<ReceiptScanResult> ScanReceiptAsync(byte[] imageData, string mimeType, List<AccountSummary> availableAccounts)
    {
        // The key check sits outside the try, so a missing key returns a plain failure and is
        // never logged as an error.
        var apiKey = GetApiKey();
        if (apiKey == null)
            return new ReceiptScanResult { Success = false, ErrorMessage = "Anthropic API key is not configured." };

        // Everything from here on, including a null account list or a null mimeType, ends in one
        // of the two catch blocks rather than escaping.
        try
        {
            // Each account is projected to camelCase keys. The model is asked to return the
            // matching id, so these ids must be real account IDs. An empty list serializes as
            // "[]", and the prompt then tells the model to leave suggestedAccountId null.
            var accountsJson = JsonSerializer.Serialize(availableAccounts.Select(a => new
            {
                id = a.Id,
                accountNumber = a.AccountNumber,
                name = a.Name,
                type = a.AccountType,
                subType = a.AccountSubType
            }));

            // This is a raw string literal, so the indentation up to the closing quotes is removed
            // and nothing is escaped. The schema keys must match the ClaudeReceiptResponse
            // properties, which JsonOpts binds case-insensitively.
            var systemPrompt = """
                You are a receipt/invoice scanner for a powder coating business accounting system.
                Analyze the provided receipt or invoice image and extract all data.
                Respond ONLY with a valid JSON object — no markdown, no explanation.

                Schema:
                {
                  "vendorName": "string or null",
                  "date": "ISO 8601 date (YYYY-MM-DD) or null",
                  "total": number or null,
                  "invoiceNumber": "string or null",
                  "lineItems": [
                    {
                      "description": "string",
                      "amount": number,
                      "suggestedAccountId": number or null,
                      "suggestedAccountName": "string or null"
                    }
                  ]
                }

                Account matching rules:
                - Materials, powder, supplies → match to a CostOfGoods or Materials account
                - Utilities (electricity, gas, water) → match to a Utilities expense account
                - Equipment, tools → match to Equipment or Supplies account
                - Freight, shipping → match to Freight or Shipping account
                - Office supplies → match to Office Supplies account
                - If unsure, leave suggestedAccountId null

                Use the provided accounts list to find the best match ID.
                """;

            // The account list goes in the user turn, after the file block, rather than in the
            // system prompt.
            var userText = $"Please scan this receipt/invoice and extract all data.\n\nAvailable accounts:\n{accountsJson}";

            // Both branches below only fill in text. Parsing and mapping are shared after the if.
            string text;
            // Matching is case-insensitive. Only an exact "application/pdf" takes the raw HTTP
            // path.
            var mt = mimeType.ToLowerInvariant();
            // A PDF cannot use the SDK's image block here, so it goes through the hand-built
            // document request.
            if (mt == "application/pdf")
            {
                // Despite its name, imageData carries the PDF bytes on this path and is
                // base64-encoded inside ScanWithRawHttpAsync.
                text = await ScanWithRawHttpAsync(apiKey, systemPrompt, userText, imageData, "application/pdf");
            }
            else
            {
                // Unrecognised image types are labelled as JPEG, so a mismatched file is rejected
                // by the service and the error surfaces through the generic catch.
                var mediaType = mt switch
                {
                    "image/jpg" or "image/jpeg" => "image/jpeg",
                    "image/png"                 => "image/png",
                    "image/gif"                 => "image/gif",
                    "image/webp"                => "image/webp",
                    _                           => "image/jpeg"
                };
                // A new client is created per call, carrying the key that was just read from
                // configuration.
                var client = new AnthropicClient(new APIAuthentication(apiKey));
                // The image block comes before the text block in the single user message, the same
                // order the PDF request uses.
                var message = new MessageParameters
                {
                    Model = Model,
                    MaxTokens = 1024,
                    SystemMessage = systemPrompt,
                    Messages = new List<Message>
                    {
                        new()
                        {
                            // There is only one user turn, with no conversation history, so each
                            // scan is independent.
                            Role = RoleType.User,
                            Content = new List<ContentBase>
                            {
                                new ImageContent
                                {
                                    // The bytes are base64-encoded in memory, which makes the
                                    // request body about a third larger than the file.
                                    Source = new ImageSource
                                    {
                                        MediaType = mediaType,
                                        Data = Convert.ToBase64String(imageData)
                                    }
                                },
                                new TextContent { Text = userText }
                            }
                        }
                    }
                };
                // A timeout from SendAsync surfaces as the OperationCanceledException handled
                // below.
                var response = await SendAsync(client, message);
                // FirstMessage is tried first; otherwise the first text block is used, and an
                // empty string falls into the "Empty response" check below.
                text = response.FirstMessage?.Text ?? response.Content?.OfType<TextContent>().FirstOrDefault()?.Text ?? "";
            }

            // A whitespace-only reply counts as empty, as does a reply with no text block at all.
            if (string.IsNullOrWhiteSpace(text))
                return new ReceiptScanResult { Success = false, ErrorMessage = "Empty response from AI." };

            // Deserialization throws JsonException on malformed text, which goes to the generic
            // catch rather than to this null check. The null branch is reached only when the reply
            // is the JSON literal null.
            var parsed = JsonSerializer.Deserialize<ClaudeReceiptResponse>(StripJsonFences(text), JsonOpts);
            // Reaching this point means the reply deserialized into the expected shape, even if
            // every field in it is null.
            if (parsed == null)
                return new ReceiptScanResult { Success = false, ErrorMessage = "Could not parse AI response." };

            // Date binds as DateTime?, which System.Text.Json reads only from ISO 8601 strings. A
            // date in any other form, or a number sent as a string, throws JsonException and fails
            // the whole scan through the generic catch.
            return new ReceiptScanResult
            {
                Success = true,
                VendorName = parsed.VendorName,
                Date = parsed.Date,
                Total = parsed.Total,
                InvoiceNumber = parsed.InvoiceNumber,
                LineItems = parsed.LineItems.Select(li => new ScannedLineItem
                {
                    Description = li.Description,
                    Amount = li.Amount,
                    SuggestedAccountId = li.SuggestedAccountId,
                    SuggestedAccountName = li.SuggestedAccountName
                }).ToList()
            };
        }
        catch (OperationCanceledException)
        {
            // This catch must come before the general Exception catch. It turns any cancellation,
            // not only the 60-second timer, into the "did not respond in time" message.
            _logger.LogWarning("Claude AI receipt scan timed out after 60 seconds");
            return new ReceiptScanResult { Success = false, ErrorMessage = "The AI service did not respond in time. Please try again." };
        }
        catch (Exception ex)
        {
            // The exception goes to the log with its stack trace, while the caller gets only a
            // fixed message.
            _logger.LogError(ex, "Error scanning receipt with AI");
            return new ReceiptScanResult { Success = false, ErrorMessage = "An error occurred while scanning the receipt." };
        }
    }

    /// <summary>
    /// This method follows the same key check, send, parse and map pipeline as ScanReceiptAsync,
    /// using text only.
    /// </summary>
    public async Task<ArFollowUpResult> DraftFollowUpEmailAsync(ArFollowUpRequest request)
    {
        // Returning before the try keeps a missing key out of the error log.
        var apiKey = GetApiKey();
        if (apiKey == null)
            return new ArFollowUpResult { Success = false, ErrorMessage = "Anthropic API key is not configured." };

        // A null request or a null Invoices list throws inside this try and comes back as the
        // generic drafting error.
        try
        {
            // Tone bands are 30 days or fewer, 31 to 60, and over 60. For example, 45 days overdue
            // gives the "firm" tone. A zero or negative count falls in the gentle band.
            var toneGuide = request.DaysOverdue <= 30
                ? "gentle and friendly — a polite reminder"
                : request.DaysOverdue <= 60
                    ? "firm and professional — clearly requesting action"
                    : "serious and direct — emphasizing urgency and potential consequences";

            // Amounts are formatted with F2 under the current culture, so the decimal separator
            // depends on the server locale.
            var invoiceLines = string.Join("\n", request.Invoices.Select(i =>
                $"  - Invoice {i.InvoiceNumber}: ${i.Amount:F2} ({i.DaysOverdue} days overdue)"));

            // The raw literal sends the doubled backslash to the model exactly as typed. The
            // schema's subject and body keys bind to ClaudeArEmailResponse.
            var systemPrompt = """
                You are an accounts receivable specialist for a powder coating business.
                Draft professional follow-up emails for overdue invoices.
                Respond ONLY with a valid JSON object — no markdown, no explanation.

                Schema:
                {
                  "subject": "string",
                  "body": "string (plain text, use \\n for line breaks)"
                }
                """;

            // With a single $, each {…} is an interpolation, and the $ before a value is a literal
            // dollar sign. For example, an AmountOwed of 1234.5 prints as "$1234.50", with no
            // thousands separator. An empty Invoices list leaves the invoice section blank.
            var userText = $"""
                Draft a follow-up email for an overdue account. Tone: {toneGuide}.

                Customer: {request.CustomerName}
                Our company: {request.CompanyName}
                Total amount owed: ${request.AmountOwed:F2}
                Days overdue: {request.DaysOverdue} days

                Outstanding invoices:
                {invoiceLines}

                Requirements:
                - Address the customer by name
                - List all invoice numbers
                - State the total amount due clearly
                - Match the tone: {toneGuide}
                - Sign off with {request.CompanyName} — Accounts Receivable
                - Keep it concise (under 200 words for body)
                - Do NOT include any placeholders like [phone number] — omit contact details if unknown
                """;

            // A fresh client is created per call, as in the other methods.
            var client = new AnthropicClient(new APIAuthentication(apiKey));
            // The 1024-token cap is far above the 200-word body the prompt asks for, so normal
            // replies are not cut off.
            var message = new MessageParameters
            {
                Model = Model,
                MaxTokens = 1024,
                SystemMessage = systemPrompt,
                Messages = new List<Message>
                {
                    new() { Role = RoleType.User, Content = new List<ContentBase> { new TextContent { Text = userText } } }
                }
            };

            // Goes through the shared 60-second timeout.
            var response = await SendAsync(client, message);
            // The same text extraction fallback as the receipt scan.
            var text = response.FirstMessage?.Text ?? response.Content?.OfType<TextContent>().FirstOrDefault()?.Text ?? "";

            // An empty reply is reported without attempting to parse it.
            if (string.IsNullOrWhiteSpace(text))
                return new ArFollowUpResult { Success = false, ErrorMessage = "Empty response from AI." };

            // Subject and Body are nullable, so a reply that omits them still deserializes and is
            // returned as a success with null fields.
            var parsed = JsonSerializer.Deserialize<ClaudeArEmailResponse>(StripJsonFences(text), JsonOpts);
            if (parsed == null)
                return new ArFollowUpResult { Success = false, ErrorMessage = "Could not parse AI response." };

            // The draft is passed on as the model wrote it. Length, tone and sign-off are not
            // checked here.
            return new ArFollowUpResult
            {
                Success = true,
                Subject = parsed.Subject,
                Body = parsed.Body
            };
        }
        catch (OperationCanceledException)
        {
            // A timeout on this method is logged as a warning, not an error.
            _logger.LogWarning("Claude AI AR follow-up draft timed out after 60 seconds");
            return new ArFollowUpResult { Success = false, ErrorMessage = "The AI service did not respond in time. Please try again." };
        }
        catch (Exception ex)
        {
            // Any other failure, including malformed JSON, is logged with the exception and
            // returned as a generic message.
            _logger.LogError(ex, "Error drafting AR follow-up email with AI");
            return new ArFollowUpResult { Success = false, ErrorMessage = "An error occurred while drafting the email." };
        }
    }

    /// <summary>
    /// Asks for one best account plus alternatives for a single transaction, using the same
    /// pipeline as the other methods.
    /// </summary>
    public async Task<AccountSuggestionResult> SuggestAccountAsync(AccountSuggestionRequest request)
    {
        // Same early exit as every other public method.
        var apiKey = GetApiKey();
        if (apiKey == null)
            return new AccountSuggestionResult { Success = false, ErrorMessage = "Anthropic API key is not configured." };

        // A null AvailableAccounts list throws inside this try and is reported as a generic error.
        try
        {
            // This is the same projection as in ScanReceiptAsync, so both prompts describe
            // accounts with identical keys.
            var accountsJson = JsonSerializer.Serialize(request.AvailableAccounts.Select(a => new
            {
                id = a.Id,
                accountNumber = a.AccountNumber,
                name = a.Name,
                type = a.AccountType,
                subType = a.AccountSubType
            }));

            // The prompt asks for at most three alternatives with confidence above 0.3, but the
            // mapping below passes through whatever count and confidence values come back.
            var systemPrompt = """
                You are an accounting expert for a powder coating business.
                Given a vendor, description, and amount, suggest the best matching expense account from the provided list.
                Respond ONLY with a valid JSON object — no markdown, no explanation.

                Schema:
                {
                  "suggestedAccountId": number or null,
                  "suggestedAccountName": "string or null",
                  "reasoning": "string — one sentence explaining the match",
                  "alternatives": [
                    {
                      "accountId": number,
                      "accountName": "string",
                      "confidence": number (0.0 to 1.0),
                      "reasoning": "string"
                    }
                  ]
                }

                Return up to 3 alternatives (not including the primary suggestion).
                Confidence: 1.0 = perfect match, 0.0 = no match. Only include alternatives with confidence > 0.3.
                """;

            // AppendLine uses Environment.NewLine, so line endings in this prompt depend on the
            // host OS, unlike the raw string prompts.
            var userText = new System.Text.StringBuilder();
            // This heading line is always sent, even when vendor and description are both missing.
            userText.AppendLine("Suggest the best expense account for this transaction:");
            // Blank vendor or description lines are left out entirely rather than sent empty. The
            // amount is always included, even when it is zero.
            if (!string.IsNullOrWhiteSpace(request.VendorName))
                userText.AppendLine($"Vendor: {request.VendorName}");
            // The description is optional, like the vendor.
            if (!string.IsNullOrWhiteSpace(request.Description))
                userText.AppendLine($"Description: {request.Description}");
            // The amount uses F2 under the current culture. For example, 89.9 is sent as "$89.90".
            userText.AppendLine($"Amount: ${request.Amount:F2}");
            // A blank line separates the transaction details from the account list.
            userText.AppendLine();
            // The list that follows is the only set of accounts the model is told to choose from.
            userText.AppendLine("Available accounts:");
            // The JSON array is appended as a single line of text.
            userText.AppendLine(accountsJson);

            // A new client is created per call.
            var client = new AnthropicClient(new APIAuthentication(apiKey));
            // The built prompt is converted to a string once, inside the single user message.
            var message = new MessageParameters
            {
                Model = Model,
                MaxTokens = 1024,
                SystemMessage = systemPrompt,
                Messages = new List<Message>
                {
                    new() { Role = RoleType.User, Content = new List<ContentBase> { new TextContent { Text = userText.ToString() } } }
                }
            };

            // Goes through the shared 60-second timeout.
            var response = await SendAsync(client, message);
            // The same fallback chain for reading the reply text.
            var text = response.FirstMessage?.Text ?? response.Content?.OfType<TextContent>().FirstOrDefault()?.Text ?? "";

            // An empty reply is reported before any parsing.
            if (string.IsNullOrWhiteSpace(text))
                return new AccountSuggestionResult { Success = false, ErrorMessage = "Empty response from AI." };

            // AccountId on each alternative is a non-nullable int, so an alternative with a null
            // or missing-then-null accountId throws JsonException and fails the whole suggestion.
            var parsed = JsonSerializer.Deserialize<ClaudeAccountSuggestionResponse>(StripJsonFences(text), JsonOpts);
            // Null only for a literal JSON null reply.
            if (parsed == null)
                return new AccountSuggestionResult { Success = false, ErrorMessage = "Could not parse AI response." };

            // The suggested ID is not checked against AvailableAccounts, so an ID outside the list
            // is passed through.
            return new AccountSuggestionResult
            {
                Success = true,
                SuggestedAccountId = parsed.SuggestedAccountId,
                SuggestedAccountName = parsed.SuggestedAccountName,
                Reasoning = parsed.Reasoning,
                Alternatives = parsed.Alternatives.Select(a => new AccountSuggestion
                {
                    AccountId = a.AccountId,
                    AccountName = a.AccountName,
                    Confidence = a.Confidence,
                    Reasoning = a.Reasoning
                }).ToList()
            };
        }
        catch (OperationCanceledException)
        {
            // Logged as a warning with the fixed 60-second wording.
            _logger.LogWarning("Claude AI account suggestion timed out after 60 seconds");
            return new AccountSuggestionResult { Success = false, ErrorMessage = "The AI service did not respond in time. Please try again." };
        }
        catch (Exception ex)
        {
            // The full exception is logged, and the caller gets only the generic message.
            _logger.LogError(ex, "Error suggesting account with AI");
            return new AccountSuggestionResult { Success = false, ErrorMessage = "An error occurred while suggesting an account." };
        }
    }

    /// <summary>
    /// Turns one period's figures into plain-English bullets and a sentiment label.
    /// </summary>
    public async Task<FinancialSummaryResult> GenerateFinancialSummaryAsync(FinancialSummaryRequest request)
    {
        // Same early exit as the other methods.
        var apiKey = GetApiKey();
        if (apiKey == null)
            return new FinancialSummaryResult { Success = false, ErrorMessage = "Anthropic API key is not configured." };

        // A null ExpensesByCategory list throws inside this try and is returned as a generic
        // failure.
        try
        {
            // The // notes inside the schema are prompt text only. The 4 to 6 bullet count is a
            // request to the model and is not enforced when the reply is mapped.
            var systemPrompt = """
                You are a financial advisor for a powder coating business.
                Analyze the provided financial data and generate a plain-English summary.
                Respond ONLY with a valid JSON object — no markdown, no explanation.

                Schema:
                {
                  "bullets": ["string", ...],   // 4 to 6 plain-English bullet points
                  "sentiment": "positive" | "neutral" | "concerning"
                }

                Rules:
                - Each bullet must be one clear sentence in plain English — no accounting jargon
                - Cover revenue trends, expense levels, AR health, and any notable risks or opportunities
                - sentiment = "positive" if the business is clearly profitable and AR is healthy
                - sentiment = "concerning" if net income is negative, AR overdue is high, or expenses grew significantly
                - sentiment = "neutral" otherwise
                - Do NOT use markdown formatting inside the bullets (no **bold**, no #headings)
                """;

            // Only the eight largest categories go into the prompt. Ties keep their input order
            // because OrderByDescending is a stable sort.
            var expensesJson = JsonSerializer.Serialize(
                request.ExpensesByCategory.OrderByDescending(e => e.Amount).Take(8)
                    .Select(e => new { category = e.Category, amount = e.Amount }));

            // Guarded so that zero or negative prior revenue gives 0% instead of dividing by zero.
            // For example, 12,000 against a prior 10,000 gives 20.0%.
            var revenueChangePercent = request.PriorMonthRevenue > 0
                ? ((request.TotalRevenue - request.PriorMonthRevenue) / request.PriorMonthRevenue) * 100
                : 0;

            // NetIncome is printed as supplied by the request and is not recomputed from revenue
            // minus expenses. The percentage uses F1, so 20 prints as "20.0%".
            var userText = $"""
                Generate a financial health summary for {request.CompanyName}.

                Period: {request.Period}
                Total Revenue: ${request.TotalRevenue:F2}
                Total Expenses: ${request.TotalExpenses:F2}
                Net Income: ${request.NetIncome:F2}
                Prior Month Revenue: ${request.PriorMonthRevenue:F2}
                Prior Month Expenses: ${request.PriorMonthExpenses:F2}
                Revenue Change vs Prior Month: {revenueChangePercent:F1}%

                Accounts Receivable:
                - Total Outstanding: ${request.TotalArOutstanding:F2}
                - Amount Overdue >30 days: ${request.ArOverdue30Days:F2}
                - Overdue Invoice Count: {request.OverdueInvoiceCount}

                Top Expense Categories:
                {expensesJson}
                """;

            // A new client is created per call.
            var client = new AnthropicClient(new APIAuthentication(apiKey));
            // A single text turn with a 1024-token cap.
            var message = new MessageParameters
            {
                Model = Model,
                MaxTokens = 1024,
                SystemMessage = systemPrompt,
                Messages = new List<Message>
                {
                    new() { Role = RoleType.User, Content = new List<ContentBase> { new TextContent { Text = userText } } }
                }
            };

            // Goes through the shared 60-second timeout.
            var response = await SendAsync(client, message);
            // The same text extraction as the other methods.
            var text = response.FirstMessage?.Text ?? response.Content?.OfType<TextContent>().FirstOrDefault()?.Text ?? "";

            // An empty reply returns a failure without parsing.
            if (string.IsNullOrWhiteSpace(text))
                return new FinancialSummaryResult { Success = false, ErrorMessage = "Empty response from AI." };

            // Both fields are nullable, so a reply missing either one still parses.
            var parsed = JsonSerializer.Deserialize<ClaudeFinancialSummaryResponse>(StripJsonFences(text), JsonOpts);
            // Null only for a literal JSON null reply.
            if (parsed == null)
                return new FinancialSummaryResult { Success = false, ErrorMessage = "Could not parse AI response." };

            // Whatever the model sends, the sentiment is lower-cased and forced into the three
            // allowed values; anything else, or null, becomes "neutral".
            var validSentiments = new[] { "positive", "neutral", "concerning" };
            // For example, "Positive" becomes "positive", while "mixed" or a missing value becomes
            // "neutral". A null sentiment makes Contains receive null, which returns false.
            var sentiment = validSentiments.Contains(parsed.Sentiment?.ToLowerInvariant())
                ? parsed.Sentiment!.ToLowerInvariant()
                : "neutral";

            // Bullets is never null on a successful result: a missing array becomes an empty list.
            return new FinancialSummaryResult
            {
                Success = true,
                Bullets = parsed.Bullets ?? new List<string>(),
                Sentiment = sentiment
            };
        }
        catch (OperationCanceledException)
        {
            // A timeout is logged as a warning.
            _logger.LogWarning("Claude AI financial summary timed out after 60 seconds");
            return new FinancialSummaryResult { Success = false, ErrorMessage = "The AI service did not respond in time. Please try again." };
        }
        catch (Exception ex)
        {
            // Other failures are logged with the exception.
            _logger.LogError(ex, "Error generating financial summary with AI");
            return new FinancialSummaryResult { Success = false, ErrorMessage = "An error occurred while generating the summary." };
        }
    }

    /// <summary>
    /// Asks the model to project 30, 60 and 90-day cash positions from open invoices, bills and
    /// pipeline jobs.
    /// </summary>
    public async Task<CashFlowForecastResult> GenerateCashFlowForecastAsync(CashFlowForecastRequest request)
    {
        // Same early exit as the other methods.
        var apiKey = GetApiKey();
        if (apiKey == null)
            return new CashFlowForecastResult { Success = false, ErrorMessage = "Anthropic API key is not configured." };

        // Serialization or parse failures below are caught here.
        try
        {
            // The "{ same structure }" placeholders are not valid JSON. They only tell the model
            // to repeat the period shape, which must match ClaudeCashFlowPeriod.
            var systemPrompt = """
                You are a cash flow analyst for a powder coating business.
                Given open AR invoices, outstanding vendor bills, and active jobs in the pipeline, project the business's
                30, 60, and 90-day cash position.
                Respond ONLY with a valid JSON object — no markdown, no explanation.

                Schema:
                {
                  "next30Days": {
                    "expectedInflows": number,
                    "expectedOutflows": number,
                    "netCashFlow": number,
                    "keyItems": ["string", ...]
                  },
                  "next60Days": { same structure },
                  "next90Days": { same structure },
                  "insights": ["string", ...],
                  "outlook": "strong" | "moderate" | "tight" | "concerning"
                }

                Rules:
                - Base inflow estimates on invoice due dates and typical days-to-pay patterns provided
                - Include pipeline jobs as probable inflows in the 60-90 day window (jobs near completion sooner)
                - Base outflow estimates on bill due dates
                - keyItems: 2-4 specific items driving the period's numbers (e.g. "$3,200 from Acme Corp invoice INV-2601-0012 due in 15 days")
                - insights: 3-5 plain-English observations about cash position, timing risks, or opportunities
                - outlook: overall 90-day cash health assessment
                - All dollar amounts must be numbers (not strings)
                - Do NOT include currency symbols inside number fields
                """;

            // The request objects are serialized with default options, so property names keep
            // their C# casing in the prompt.
            var invoicesJson = JsonSerializer.Serialize(request.OpenInvoices);
            // Bills are serialized with default options, like the invoices.
            var billsJson = JsonSerializer.Serialize(request.OpenBills);
            // Jobs are serialized with default options, like the invoices and bills.
            var jobsJson = JsonSerializer.Serialize(request.ActiveJobs);

            // AsOfDate is inserted with its default string form.
            var userText = $"""
                Generate a 30/60/90-day cash flow forecast for {request.CompanyName} as of {request.AsOfDate}.

                Open AR Invoices (money coming in):
                {invoicesJson}

                Outstanding Bills / AP (money going out):
                {billsJson}

                Active Job Pipeline (expected future invoicing):
                {jobsJson}
                """;

            // A new client is created per call.
            var client = new AnthropicClient(new APIAuthentication(apiKey));
            // The 1500-token cap leaves room for three periods plus insights. A reply cut off at
            // the cap is truncated JSON, which throws during deserialization and ends in the
            // generic catch.
            var message = new MessageParameters
            {
                Model = Model,
                MaxTokens = 1500,
                SystemMessage = systemPrompt,
                Messages = new List<Message>
                {
                    new() { Role = RoleType.User, Content = new List<ContentBase> { new TextContent { Text = userText } } }
                }
            };

            // Goes through the shared 60-second timeout.
            var response = await SendAsync(client, message);
            // The same fallback chain for the reply text.
            var text = response.FirstMessage?.Text ?? response.Content?.OfType<TextContent>().FirstOrDefault()?.Text ?? "";

            // An empty reply is reported without parsing.
            if (string.IsNullOrWhiteSpace(text))
                return new CashFlowForecastResult { Success = false, ErrorMessage = "Empty response from AI." };

            // Dollar amounts bind to decimal. A quoted number or one with a currency symbol throws
            // JsonException.
            var parsed = JsonSerializer.Deserialize<ClaudeCashFlowResponse>(StripJsonFences(text), JsonOpts);
            // Null only for a literal JSON null reply.
            if (parsed == null)
                return new CashFlowForecastResult { Success = false, ErrorMessage = "Could not parse AI response." };

            // The accepted values match the outlook enumeration in the prompt.
            var validOutlooks = new[] { "strong", "moderate", "tight", "concerning" };
            // An outlook outside the four allowed values, or a null one, becomes "moderate".
            var outlook = validOutlooks.Contains(parsed.Outlook?.ToLowerInvariant())
                ? parsed.Outlook!.ToLowerInvariant()
                : "moderate";

            // NetCashFlow is taken from the model as given, not recomputed from inflows minus
            // outflows, so the three numbers in a period may not agree. A missing period key
            // leaves the default object, whose amounts read as zero.
            return new CashFlowForecastResult
            {
                Success = true,
                Next30Days = new CashFlowPeriod
                {
                    ExpectedInflows = parsed.Next30Days.ExpectedInflows,
                    ExpectedOutflows = parsed.Next30Days.ExpectedOutflows,
                    NetCashFlow = parsed.Next30Days.NetCashFlow,
                    KeyItems = parsed.Next30Days.KeyItems ?? new List<string>()
                },
                Next60Days = new CashFlowPeriod
                {
                    ExpectedInflows = parsed.Next60Days.ExpectedInflows,
                    ExpectedOutflows = parsed.Next60Days.ExpectedOutflows,
                    NetCashFlow = parsed.Next60Days.NetCashFlow,
                    KeyItems = parsed.Next60Days.KeyItems ?? new List<string>()
                },
                Next90Days = new CashFlowPeriod
                {
                    ExpectedInflows = parsed.Next90Days.ExpectedInflows,
                    ExpectedOutflows = parsed.Next90Days.ExpectedOutflows,
                    NetCashFlow = parsed.Next90Days.NetCashFlow,
                    KeyItems = parsed.Next90Days.KeyItems ?? new List<string>()
                },
                Insights = parsed.Insights ?? new List<string>(),
                Outlook = outlook
            };
        }
        catch (OperationCanceledException)
        {
            // A timeout is logged as a warning.
            _logger.LogWarning("Claude AI cash flow forecast timed out after 60 seconds");
            return new CashFlowForecastResult { Success = false, ErrorMessage = "The AI service did not respond in time. Please try again." };
        }
        catch (Exception ex)
        {
            // Other failures are logged with the exception.
            _logger.LogError(ex, "Error generating cash flow forecast with AI");
            return new CashFlowForecastResult { Success = false, ErrorMessage = "An error occurred while generating the forecast." };
        }
    }

    /// <summary>
    /// Asks the model to flag duplicate, spiking, unfamiliar-vendor and over-budget bills from data
    /// the caller prepares.
    /// </summary>
    public async Task<AnomalyDetectionResult> DetectAnomaliesAsync(AnomalyDetectionRequest request)
    {
        // Same early exit as the other methods.
        var apiKey = GetApiKey();
        if (apiKey == null)
            return new AnomalyDetectionResult { Success = false, ErrorMessage = "Anthropic API key is not configured." };

        // Failures from here on become a failed result rather than an exception.
        try
        {
            // All thresholds, such as 2.5x a vendor's average, $500 for a new vendor and 50% or
            // 100% overruns, exist only in this prompt. The code below never checks the returned
            // flags against them.
            var systemPrompt = """
                You are an accounting auditor for a powder coating business.
                Analyze the provided bills, vendor history, and account trends for anomalies.
                Respond ONLY with a valid JSON object — no markdown, no explanation.

                Schema:
                {
                  "flags": [
                    {
                      "type": "duplicate" | "amount_spike" | "unusual_vendor" | "account_overrun",
                      "severity": "critical" | "warning" | "info",
                      "title": "string — short headline",
                      "description": "string — 1-2 sentences explaining what was found",
                      "recommendedAction": "string — one clear action the user should take, or null",
                      "billNumber": "string or null — bill number if this flag relates to a specific bill"
                    }
                  ]
                }

                Detection rules:
                - duplicate: same vendor + same or near-identical amount within 30 days, or same vendor invoice number appearing more than once
                - amount_spike: a single bill is more than 2.5x that vendor's average invoice amount
                - unusual_vendor: a vendor that has never appeared before (not in history) with a bill over $500
                - account_overrun: an expense account running more than 50% above its average monthly spend this month
                - severity critical: duplicates (risk of double payment), account_overrun > 100% over average
                - severity warning: amount_spike, account_overrun 50-100% over average, unusual_vendor
                - severity info: minor anomalies worth noting but low risk
                - Only flag real anomalies — do not flag items when data is insufficient to draw a conclusion
                - If no anomalies are found, return an empty flags array
                """;

            // Default serialization keeps the C# property names.
            var billsJson = JsonSerializer.Serialize(request.RecentBills);
            // The vendor averages are sent as serialized, with no filtering.
            var vendorHistoryJson = JsonSerializer.Serialize(request.VendorHistory);
            // The account trends are sent as serialized, with no filtering.
            var accountTrendsJson = JsonSerializer.Serialize(request.AccountTrends);

            // The "last 90 days" and "this month" labels describe what the caller is expected to
            // pass. The code does not filter or check the data's dates.
            var userText = $"""
                Analyze the following data for anomalies for {request.CompanyName}.

                Recent Bills (last 90 days):
                {billsJson}

                Vendor History (averages):
                {vendorHistoryJson}

                Account Spend Trends (this month vs historical):
                {accountTrendsJson}
                """;

            // A new client is created per call.
            var client = new AnthropicClient(new APIAuthentication(apiKey));
            // The 1500-token cap allows for several flags. A truncated reply fails to parse.
            var message = new MessageParameters
            {
                Model = Model,
                MaxTokens = 1500,
                SystemMessage = systemPrompt,
                Messages = new List<Message>
                {
                    new() { Role = RoleType.User, Content = new List<ContentBase> { new TextContent { Text = userText } } }
                }
            };

            // Goes through the shared 60-second timeout.
            var response = await SendAsync(client, message);
            // The same text extraction as the other methods.
            var text = response.FirstMessage?.Text ?? response.Content?.OfType<TextContent>().FirstOrDefault()?.Text ?? "";

            // An empty reply counts as a failure, unlike an empty flags array, which is a success.
            if (string.IsNullOrWhiteSpace(text))
                return new AnomalyDetectionResult { Success = false, ErrorMessage = "Empty response from AI." };

            // Every flag field is nullable, so partial flags still parse.
            var parsed = JsonSerializer.Deserialize<ClaudeAnomalyResponse>(StripJsonFences(text), JsonOpts);
            // Null only for a literal JSON null reply.
            if (parsed == null)
                return new AnomalyDetectionResult { Success = false, ErrorMessage = "Could not parse AI response." };

            // A null flags array is treated as no anomalies found.
            var flags = (parsed.Flags ?? new List<ClaudeAnomalyFlag>()).Select(f => new AnomalyFlag
            {
                Type = f.Type,
                Severity = f.Severity?.ToLowerInvariant() ?? "warning",
                Title = f.Title,
                Description = f.Description,
                RecommendedAction = f.RecommendedAction,
                BillNumber = f.BillNumber
            }).ToList();

            // Severities are only lower-cased, not restricted, so an unexpected value stays in
            // Flags but adds to none of the three counts. For example, flags of "Critical", null
            // and "high" become "critical", "warning" and "high", which gives counts of 1, 1 and 0
            // for three flags.
            return new AnomalyDetectionResult
            {
                Success = true,
                Flags = flags,
                CriticalCount = flags.Count(f => f.Severity == "critical"),
                WarningCount = flags.Count(f => f.Severity == "warning"),
                InfoCount = flags.Count(f => f.Severity == "info")
            };
        }
        catch (OperationCanceledException)
        {
            // A timeout is logged as a warning.
            _logger.LogWarning("Claude AI anomaly detection timed out after 60 seconds");
            return new AnomalyDetectionResult { Success = false, ErrorMessage = "The AI service did not respond in time. Please try again." };
        }
        catch (Exception ex)
        {
            // Other failures are logged with the exception.
            _logger.LogError(ex, "Error running anomaly detection with AI");
            return new AnomalyDetectionResult { Success = false, ErrorMessage = "An error occurred while running the analysis." };
        }
    }

    /// <summary>
    /// The JSON replies the prompts above ask for, read with JsonOpts. Lists and periods the code
    /// dereferences directly start empty, so a missing key reads as empty.
    /// </summary>
    private class ClaudeReceiptResponse { public string? VendorName { get; set; } public DateTime? Date { get; set; } public decimal? Total { get; set; } public string? InvoiceNumber { get; set; } public List<ClaudeReceiptLineItem> LineItems { get; set; } = new(); }
    /// <summary>
    /// Amount is a non-nullable decimal, so a line item with a null amount throws JsonException and
    /// fails the scan. A missing description reads as an empty string.
    /// </summary>
    private class ClaudeReceiptLineItem { public string Description { get; set; } = string.Empty; public decimal Amount { get; set; } public int? SuggestedAccountId { get; set; } public string? SuggestedAccountName { get; set; } }
    /// <summary>
    /// Both fields are optional, so a partial email still maps to a successful result.
    /// </summary>
    private class ClaudeArEmailResponse { public string? Subject { get; set; } public string? Body { get; set; } }
    /// <summary>
    /// The primary suggestion is nullable, so "no match" is representable, and Alternatives
    /// defaults to an empty list.
    /// </summary>
    private class ClaudeAccountSuggestionResponse { public int? SuggestedAccountId { get; set; } public string? SuggestedAccountName { get; set; } public string? Reasoning { get; set; } public List<ClaudeAccountAlternative> Alternatives { get; set; } = new(); }
    /// <summary>
    /// Confidence is a decimal that the prompt asks to keep between 0.0 and 1.0. No range check is
    /// applied.
    /// </summary>
    private class ClaudeAccountAlternative { public int AccountId { get; set; } public string AccountName { get; set; } = string.Empty; public decimal Confidence { get; set; } public string? Reasoning { get; set; } }
    /// <summary>
    /// Both fields are nullable. The method replaces a null Bullets with an empty list and a null
    /// Sentiment with "neutral".
    /// </summary>
    private class ClaudeFinancialSummaryResponse { public List<string>? Bullets { get; set; } public string? Sentiment { get; set; } }
    /// <summary>
    /// Each period starts as an empty object, so a reply missing a period key still maps without a
    /// null dereference.
    /// </summary>
    private class ClaudeCashFlowResponse { public ClaudeCashFlowPeriod Next30Days { get; set; } = new(); public ClaudeCashFlowPeriod Next60Days { get; set; } = new(); public ClaudeCashFlowPeriod Next90Days { get; set; } = new(); public List<string>? Insights { get; set; } public string? Outlook { get; set; } }
    /// <summary>
    /// The amounts are non-nullable decimals that default to zero when their key is absent.
    /// KeyItems may be null and is replaced with an empty list when mapped.
    /// </summary>
    private class ClaudeCashFlowPeriod { public decimal ExpectedInflows { get; set; } public decimal ExpectedOutflows { get; set; } public decimal NetCashFlow { get; set; } public List<string>? KeyItems { get; set; } }
    /// <summary>
    /// Flags is nullable, and the method treats null as an empty list.
    /// </summary>
    private class ClaudeAnomalyResponse { public List<ClaudeAnomalyFlag>? Flags { get; set; } }
    /// <summary>
    /// Every field is nullable. Only Severity gets a default, "warning", when it is mapped.
    /// </summary>
    private class ClaudeAnomalyFlag { public string? Type { get; set; } public string? Severity { get; set; } public string? Title { get; set; } public string? Description { get; set; } public string? RecommendedAction { get; set; } public string? BillNumber { get; set; } }
}
