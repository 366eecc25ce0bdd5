/*
 * Asks an Anthropic language model to group oven-ready powder coating jobs into oven batches, then
 * turns its JSON reply into a BatchScheduleSuggestion. SuggestBatchesAsync checks the
 * configuration and the input, builds the user message with BuildPrompt, sends it together with
 * the fixed system prompt, and passes the reply text to ParseResponse. Most failures along this
 * path, whether configuration, API or parsing, come back as a suggestion with Success false and an
 * ErrorMessage rather than as an exception. The private nested classes mirror the JSON shape that
 * the system prompt demands, and ParseResponse maps them onto the application's DTOs, filling
 * defaults for missing fields.
 */
using System.Text.Json;
using Anthropic.SDK;
using Anthropic.SDK.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.DTOs.Scheduling;
using PowderCoating.Application.Interfaces;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Holds no state of its own beyond the injected configuration and logger; each call reads the key
/// and creates its own client.
/// </summary>
public class AiSchedulingService : IAiSchedulingService
{
    private readonly IConfiguration _config;
    private readonly ILogger<AiSchedulingService> _logger;

    /// <summary>
    /// Sets the scheduling rules and the exact reply schema. Its property names must match the
    /// nested Claude* classes, compared case-insensitively in ParseResponse. If one side is renamed
    /// without the other, the fields quietly deserialize as null or zero instead of failing.
    /// </summary>
    private const string SystemPrompt = """
        You are an expert powder coating shop scheduler specializing in oven batch optimization.

        Your task is to analyze a list of jobs waiting to go into the oven and organize them into optimal batches.

        RULES:
        1. Group items that share the same powder color (ColorName/ColorCode) together in one batch — this avoids costly color changeover purges between batches.
        2. If cure temperatures are specified, never mix items that require significantly different temperatures (>25°F difference) in the same batch.
        3. Never exceed the oven's MaxLoadSqFt capacity. If no capacity is set, assume unlimited but note it.
        4. Multi-coat jobs (primer then top coat) MUST have their coats in separate batches — primer pass first, top coat pass only after the primer batch is completed.
        5. Prioritize Rush and Urgent jobs first. Factor in DueDate — overdue jobs should be in the earliest batch.
        6. Respect the optimization goal: maximize_throughput = pack each batch as full as possible; minimize_lateness = schedule by urgency/due date first; minimize_color_changes = minimize the number of distinct color groups across the schedule.
        7. If multiple ovens are available, distribute batches across ovens to maximize throughput.
        8. Suggest realistic start times starting from 07:00, with cool-down time of 30 minutes between batches on the same oven.

        You must respond ONLY with a valid JSON object — no markdown, no explanation, just the JSON:

        {
          "batches": [
            {
              "batchName": "string — e.g. 'Batch 1 — Gloss Black (RAL 9005)'",
              "ovenId": number,
              "ovenName": "string",
              "suggestedStartTime": "HH:mm",
              "estimatedCycleMinutes": number,
              "cureTemperatureF": number or null,
              "estimatedSqFt": number,
              "capacityUtilization": number (0.0 to 1.0, or null if no capacity set),
              "primaryColorName": "string or null",
              "primaryColorCode": "string or null",
              "rationale": "string — 1-2 sentences explaining why these items are grouped",
              "items": [
                {
                  "jobId": number,
                  "jobItemId": number,
                  "jobItemCoatId": number,
                  "jobNumber": "string",
                  "description": "string",
                  "colorName": "string or null",
                  "colorCode": "string or null",
                  "surfaceAreaSqFt": number,
                  "coatPassNumber": number,
                  "coatName": "string",
                  "priority": "string"
                }
              ]
            }
          ],
          "summary": "string — 2-4 sentences describing the overall schedule and key decisions",
          "warnings": ["string"] — list any overdue jobs, capacity issues, or missing data (empty array if none)
        }
        """;

    public AiSchedulingService(IConfiguration config, ILogger<AiSchedulingService> logger)
    {
        _config = config;
        _logger = logger;
    }

    public async Task<BatchScheduleSuggestion> SuggestBatchesAsync(BatchSchedulingRequest request)
    {
        // The key is read on every call rather than in the constructor.
        var apiKey = _config["AI:Anthropic:ApiKey"];
        // An empty or whitespace value, or a value beginning with "your-", counts as unconfigured.
        // This returns before any network call is made.
        if (string.IsNullOrWhiteSpace(apiKey) || apiKey.StartsWith("your-"))
        {
            return new BatchScheduleSuggestion
            {
                Success = false,
                ErrorMessage = "Anthropic API key is not configured. Add AI:Anthropic:ApiKey to appsettings.json."
            };
        }

        // An empty queue is rejected early. Jobs must be non-null, because this check runs outside
        // the try block.
        if (!request.Jobs.Any())
        {
            return new BatchScheduleSuggestion
            {
                Success = false,
                ErrorMessage = "No jobs in the queue to schedule."
            };
        }

        try
        {
            // A fresh client is built for each request from the key checked above.
            var api = new AnthropicClient(apiKey);
            var userMessage = BuildPrompt(request);

            _logger.LogInformation(
                "Sending oven scheduling request to Claude: {JobCount} jobs, {OvenCount} ovens",
                request.Jobs.Count, request.Ovens.Count);

            // MaxTokens caps the reply length. A large queue can produce JSON that is cut off, and
            // that then surfaces as a parse failure from ParseResponse.
            var parameters = new MessageParameters
            {
                Model = "claude-sonnet-4-6",
                MaxTokens = 4096,
                SystemMessage = SystemPrompt,
                Messages = new List<Message>
                {
                    new() { Role = RoleType.User, Content = new List<ContentBase> { new TextContent { Text = userMessage } } }
                }
            };

            var response = await api.Messages.GetClaudeMessageAsync(parameters);
            // Takes the FirstMessage text first, then the first text content block, then an empty
            // string. An empty reply is not an error here; it fails deserialization later and
            // becomes a "Failed to parse" result.
            var rawJson = response.FirstMessage?.Text ?? response.Content.OfType<TextContent>().FirstOrDefault()?.Text ?? "";

            _logger.LogInformation(
                "Claude scheduling response received ({Length} chars)",
                rawJson.Length);

            // ParseResponse catches its own exceptions, so the outer catch only sees errors from
            // the request itself.
            return ParseResponse(rawJson);
        }
        catch (Exception ex)
        {
            // The exception message is passed through to the caller inside ErrorMessage.
            _logger.LogError(ex, "Error calling Claude AI for oven scheduling");
            return new BatchScheduleSuggestion
            {
                Success = false,
                ErrorMessage = "AI service error: " + ex.Message
            };
        }
    }

    private static string BuildPrompt(BatchSchedulingRequest request)
    {
        // Default serializer options keep the C# PascalCase property names. That is why the notes
        // below can refer to AlreadyBaked, ColorName and TotalSqFt by those exact names. Ovens are
        // written compactly and jobs indented.
        var ovensJson = JsonSerializer.Serialize(request.Ovens, new JsonSerializerOptions { WriteIndented = false });
        var jobsJson  = JsonSerializer.Serialize(request.Jobs,  new JsonSerializerOptions { WriteIndented = true  });

        // Adds per-request coat-sequence and colour notes on top of the system prompt. The
        // schedule date is formatted as yyyy-MM-dd, for example 2024-03-05.
        return $"""
            Please create an optimized oven batch schedule.

            Scheduling date: {request.ScheduleFromDate:yyyy-MM-dd}
            Optimization goal: {request.OptimizationGoal}

            Available ovens:
            {ovensJson}

            Jobs ready for the oven:
            {jobsJson}

            Important notes:
            - Items with AlreadyBaked=true have already completed that coat — skip them.
            - Items must be scheduled in coat sequence order (sequence 1 before sequence 2, etc.).
            - A coat with sequence > 1 can only be scheduled AFTER sequence 1 for the same item is in a completed batch.
            - For this schedule, assume all sequence-1 coats can be scheduled now, and plan sequence-2+ coats as separate later batches.
            - If an item has no ColorName/ColorCode, it can be batched with any items of similar cure temperature.
            - TotalSqFt is pre-calculated as SurfaceAreaSqFt × Quantity.

            Respond with the JSON object only.
            """;
    }

    private static BatchScheduleSuggestion ParseResponse(string rawText)
    {
        try
        {
            var cleaned = rawText.Trim();
            // Fence stripping runs only when the reply starts with a code fence. It keeps
            // everything from the first '{' to the last '}' inclusive, so "```json\n{...}\n```"
            // becomes "{...}". If no brace pair exists, the text is left as is and deserialization
            // throws.
            if (cleaned.StartsWith("```"))
            {
                var first = cleaned.IndexOf('{');
                var last  = cleaned.LastIndexOf('}');
                if (first >= 0 && last > first)
                    cleaned = cleaned[first..(last + 1)];
            }

            // Case-insensitive matching lets the camelCase keys in the reply bind to the
            // PascalCase properties.
            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var parsed = JsonSerializer.Deserialize<ClaudeSchedulingResponse>(cleaned, opts);

            // Reached when the reply is the JSON literal null.
            if (parsed == null)
                return new BatchScheduleSuggestion { Success = false, ErrorMessage = "AI returned an unexpected format." };

            // Maps the reply to the DTOs with defaults for missing fields. A batch without a name
            // becomes "Batch N" from its 1-based position, so the third batch becomes "Batch 3". A
            // cycle time of zero or less becomes 45 minutes, a null utilization becomes 0, and an
            // item without a priority becomes "Normal". The oven id goes into EquipmentId.
            return new BatchScheduleSuggestion
            {
                Success = true,
                Summary = parsed.Summary ?? string.Empty,
                Warnings = parsed.Warnings ?? new List<string>(),
                Batches = (parsed.Batches ?? new List<ClaudeBatch>()).Select(b => new SuggestedBatch
                {
                    BatchName             = b.BatchName ?? $"Batch {parsed.Batches!.IndexOf(b) + 1}",
                    EquipmentId           = b.OvenId,
                    OvenName              = b.OvenName ?? string.Empty,
                    SuggestedStartTime    = b.SuggestedStartTime,
                    EstimatedCycleMinutes = b.EstimatedCycleMinutes > 0 ? b.EstimatedCycleMinutes : 45,
                    CureTemperatureF      = b.CureTemperatureF,
                    EstimatedSqFt         = b.EstimatedSqFt,
                    CapacityUtilization   = b.CapacityUtilization ?? 0,
                    PrimaryColorName      = b.PrimaryColorName,
                    PrimaryColorCode      = b.PrimaryColorCode,
                    Rationale             = b.Rationale ?? string.Empty,
                    Items = (b.Items ?? new List<ClaudeBatchItem>()).Select(i => new SuggestedBatchItem
                    {
                        JobId            = i.JobId,
                        JobItemId        = i.JobItemId,
                        JobItemCoatId    = i.JobItemCoatId,
                        JobNumber        = i.JobNumber ?? string.Empty,
                        Description      = i.Description ?? string.Empty,
                        ColorName        = i.ColorName,
                        ColorCode        = i.ColorCode,
                        SurfaceAreaSqFt  = i.SurfaceAreaSqFt,
                        CoatPassNumber   = i.CoatPassNumber,
                        CoatName         = i.CoatName ?? string.Empty,
                        Priority         = i.Priority ?? "Normal"
                    }).ToList()
                }).ToList()
            };
        }
        catch (Exception ex)
        {
            // Covers malformed JSON and type mismatches, for example a string where a number is
            // expected.
            return new BatchScheduleSuggestion { Success = false, ErrorMessage = "Failed to parse AI response: " + ex.Message };
        }
    }

    /// <summary>
    /// The root of the expected reply. All three members are nullable, so missing keys become empty
    /// values instead of errors.
    /// </summary>
    private class ClaudeSchedulingResponse { public List<ClaudeBatch>? Batches { get; set; } public string? Summary { get; set; } public List<string>? Warnings { get; set; } }
    /// <summary>
    /// Non-nullable numbers such as OvenId, EstimatedCycleMinutes and EstimatedSqFt become 0 when
    /// the key is absent. Only CureTemperatureF and CapacityUtilization can stay null.
    /// </summary>
    private class ClaudeBatch { public string? BatchName { get; set; } public int OvenId { get; set; } public string? OvenName { get; set; } public string? SuggestedStartTime { get; set; } public int EstimatedCycleMinutes { get; set; } public decimal? CureTemperatureF { get; set; } public decimal EstimatedSqFt { get; set; } public decimal? CapacityUtilization { get; set; } public string? PrimaryColorName { get; set; } public string? PrimaryColorCode { get; set; } public string? Rationale { get; set; } public List<ClaudeBatchItem>? Items { get; set; } }
    /// <summary>
    /// Its ids are copied unchanged into SuggestedBatchItem. A missing id comes through as 0 and is
    /// not checked against the jobs that were sent.
    /// </summary>
    private class ClaudeBatchItem { public int JobId { get; set; } public int JobItemId { get; set; } public int JobItemCoatId { get; set; } public string? JobNumber { get; set; } public string? Description { get; set; } public string? ColorName { get; set; } public string? ColorCode { get; set; } public decimal SurfaceAreaSqFt { get; set; } public int CoatPassNumber { get; set; } public string? CoatName { get; set; } public string? Priority { get; set; } }
}
