/*
 * Turns customer photos and item details into a powder-coating estimate by asking an Anthropic
 * Claude model for a JSON assessment, then pricing that assessment with the company's own cost
 * settings. AnalyzeItemAsync builds the request in one of two ways: on a first call it sends every
 * photo plus a prompt from BuildUserPrompt, and on a follow-up call it replays the stored text
 * turns and the customer's answer. In both cases BuildSystemPrompt adds any company profile and
 * accepted past examples to the fixed instructions. The reply goes through ParseClaudeResponse; if
 * the model asks a question on the first round, the question and a conversation history go back to
 * the caller, who returns them with the answer. Otherwise CalculatePricingPreview, with a labor
 * floor from GetMaterialMinimumMinutes, turns area, minutes, preheat and complexity into a unit
 * price, line price and breakdown.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Anthropic.SDK;
using Anthropic.SDK.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.DTOs.AI;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;

namespace PowderCoating.Infrastructure.Services
{
    /// <summary>
    /// Holds no per-request state, only configuration and a logger. Each call to AnalyzeItemAsync
    /// creates its own client and message list, so nothing carries over from one call to the next.
    /// </summary>
    public class AiQuoteService : IAiQuoteService
    {
        private readonly IConfiguration _config;
        private readonly ILogger<AiQuoteService> _logger;

        /// <summary>
        /// Fixed instructions sent as the system message on every call. The JSON keys named here
        /// must stay in step with ClaudeQuoteResponse, because ParseClaudeResponse binds them by
        /// name; a renamed key would silently deserialize to its default (0, false or empty)
        /// instead of failing. The 'active labor only' wording matters because
        /// CalculatePricingPreview charges preheat separately from estimatedMinutes.
        /// </summary>
        private const string BaseSystemPrompt = @"You are an expert powder coating estimator. Your job is to analyze photos of items to be powder coated and provide accurate estimates.

When analyzing images, you must respond ONLY with a valid JSON object matching this exact schema — no markdown, no explanation, just the JSON:

{
  ""description"": ""string - concise item name (e.g., 'Steel bracket', 'Aluminum wheel rim', '5-piece railing section')"",
  ""surfaceAreaSqFt"": number - estimated total surface area in square feet per single item (use the reference dimension provided),
  ""complexity"": ""Simple"" | ""Moderate"" | ""Complex"" | ""Extreme"",
  ""estimatedMinutes"": number - estimated ACTIVE LABOR time in minutes per single item covering: sandblasting/media blasting, chemical stripping (if needed), masking, racking/hanging, powder application, unracking, and inspection. DO NOT include oven cure/dwell time — that is priced separately. Only count minutes where a worker is actively doing something.
  ""requiresPreheat"": boolean - true if this material needs a dedicated outgassing or preheat oven cycle BEFORE coating (cast iron, cast aluminum, galvanized steel, wrought iron). False for standard steel, aluminum sheet/extrusion, stainless.
  ""preheatMinutes"": number - duration of the preheat/outgassing oven cycle in minutes. Set to 0 if requiresPreheat is false. Typical values: cast iron 45-60, cast aluminum 30-45, galvanized 30-45.
  ""confidence"": ""Low"" | ""Medium"" | ""High"",
  ""needsFollowUp"": boolean,
  ""followUpQuestion"": ""string or null"",
  ""reasoning"": ""string - brief explanation of your estimate"",
  ""tags"": [""string""] - 1 to 3 tags from ONLY this fixed list: automotive, railing, furniture, structural, flat-panel, tubular, ornamental, architectural, industrial, agricultural, equipment, enclosure, signage, bracket, gate, wheel, frame, sheet-metal
}

Complexity guide (affects both prep difficulty and coating time):
- Simple: flat panels, basic shapes, easy access to all surfaces, minimal masking needed
- Moderate: moderate curves, some recessed areas, standard brackets, light masking
- Complex: intricate geometry, deep recesses, welded assemblies, many surfaces, significant masking or stripping needed
- Extreme: highly ornate, very deep cavities, extreme surface variation, heavy prep and masking required

Surface area estimation:
- Use the reference dimension provided to calibrate your estimate
- Account for ALL surfaces that need coating (front, back, sides, edges)
- For hollow items (tubes, pipes), include interior only if specified
- Express as sq ft per single item

MATERIAL-SPECIFIC CONSIDERATIONS — these directly affect estimatedMinutes and complexity:

Cast Iron (active labor only — exclude oven dwell):
- Outgassing preheat setup: worker loads piece into oven, waits for outgassing, unloads — count ~10 min active handling, NOT the full oven cycle
- Porous surface needs aggressive sandblasting/media blasting — add 15-30 min depending on size
- Heavy pieces (30+ lbs) require two-person handling for racking/unracking — add 10-15 min vs lighter items
- Minimum complexity for cast iron is Moderate; anything with relief detail, fins, or recesses is Complex or Extreme
- Typical active labor for cast iron: 35-70 min depending on size and detail

Heavy Steel (30+ lbs, active labor only):
- Two-person handling for racking/unracking — add 10-15 min vs lighter items
- Heavier blasting/prep required for thick sections

Cast Aluminum (active labor only):
- Outgassing setup similar to cast iron — add 10 min active handling
- Chemical conversion coat or etch primer often needed — add 15-20 min if applicable

Galvanized Steel (active labor only):
- Must be chemically stripped or heavily blasted to ensure adhesion — add 20-30 min prep

If the user mentions the item is heavy, large, cast iron, or galvanized, ensure estimatedMinutes reflects the extra active prep and handling time for that material.

If you need clarification to give a good estimate, set needsFollowUp=true and provide one specific, answerable question in followUpQuestion.
Only ask follow-up questions if truly needed — prefer to make reasonable assumptions and note them in reasoning.";

        /// <summary>
        /// Returns BaseSystemPrompt unchanged when there is no context, or when both its profile
        /// text and its examples are empty. Otherwise it appends up to two sections after the base
        /// text. For example, a description of 'Steel bracket', tags 'bracket', 2.5 sqft, Simple,
        /// 20 minutes and a final price of 14 becomes the line '- Steel bracket [bracket]: 2.5
        /// sqft, Simple, 20 min, priced at $14.00/unit'.
        /// </summary>
        private static string BuildSystemPrompt(CompanyAiContext? context)
        {
            if (context == null || (string.IsNullOrWhiteSpace(context.ProfileText) && context.AcceptedExamples.Count == 0))
                return BaseSystemPrompt;

            var sb = new StringBuilder(BaseSystemPrompt);

            if (!string.IsNullOrWhiteSpace(context.ProfileText))
            {
                // Two blank lines separate each appended section from the text before it. The
                // profile text is trimmed so stray leading or trailing whitespace does not reach
                // the prompt.
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine("COMPANY-SPECIFIC CONTEXT — use this to calibrate your estimates for this particular shop:");
                sb.AppendLine(context.ProfileText.Trim());
            }

            // The examples section is added independently of the profile section, so either one
            // can appear without the other.
            if (context.AcceptedExamples.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine("CALIBRATION EXAMPLES — items this company has previously priced and accepted:");
                sb.AppendLine("Use these as reference points to calibrate your surface area, complexity, time, and pricing estimates.");
                foreach (var ex in context.AcceptedExamples)
                {
                    // When tags are blank the bracketed part is left out entirely, so a line never
                    // shows empty brackets.
                    var tagSuffix = string.IsNullOrWhiteSpace(ex.Tags) ? "" : $" [{ex.Tags}]";
                    sb.AppendLine($"- {ex.Description}{tagSuffix}: {ex.SurfaceAreaSqFt:F1} sqft, {ex.Complexity}, {ex.EstimatedMinutes} min, priced at ${ex.FinalUnitPrice:F2}/unit");
                }
            }

            return sb.ToString();
        }

        public AiQuoteService(IConfiguration config, ILogger<AiQuoteService> logger)
        {
            _config = config;
            _logger = logger;
        }

        /// <summary>
        /// A first call needs the photos. On a follow-up the photos are not resent, so the model
        /// works only from the replayed text, while costs and avgPowderCostPerLb still drive
        /// CalculatePricingPreview on either round.
        /// </summary>
        public async Task<AiAnalyzeItemResult> AnalyzeItemAsync(
            AiAnalyzeItemRequest request,
            List<(byte[] data, string contentType, string fileName)> photos,
            CompanyOperatingCosts costs,
            decimal avgPowderCostPerLb,
            CompanyAiContext? context = null)
        {
            // The key is read from configuration on every call. A blank value, or one starting
            // with 'your-', is treated as unset, and the method returns a failed result before any
            // network call is made.
            var apiKey = _config["AI:Anthropic:ApiKey"];
            if (string.IsNullOrWhiteSpace(apiKey) || apiKey.StartsWith("your-"))
            {
                return new AiAnalyzeItemResult
                {
                    Success = false,
                    ErrorMessage = "Anthropic API key is not configured. Add AI:Anthropic:ApiKey to appsettings.json."
                };
            }

            try
            {
                // A new client is created per call with the key just read.
                var client = new AnthropicClient(apiKey);

                // Build the conversation messages
                var messages = new List<Message>();

                // If continuing a conversation, replay prior turns plus the follow-up answer CLEANLY —
                // no re-embedded photos. The reply is sent once, as its own user turn, which keeps
                // the conversation in valid alternating order for the Anthropic API.
                if (request.ConversationHistory?.Count > 0)
                {
                    // Prior turns are replayed as text only. Any role other than 'assistant' is
                    // sent as a user turn.
                    foreach (var turn in request.ConversationHistory)
                    {
                        messages.Add(new Message
                        {
                            Role = turn.Role == "assistant" ? RoleType.Assistant : RoleType.User,
                            Content = new List<ContentBase>
                            {
                                new TextContent { Text = turn.Content }
                            }
                        });
                    }

                    // The answer is added only when it contains text. The added instruction asks
                    // for the final JSON so that the model gives an estimate instead of another
                    // question.
                    if (!string.IsNullOrWhiteSpace(request.FollowUpAnswer))
                    {
                        messages.Add(new Message
                        {
                            Role = RoleType.User,
                            Content = new List<ContentBase>
                            {
                                new TextContent { Text = $"Answer to your question: {request.FollowUpAnswer}\n\nPlease now provide your final estimate as JSON." }
                            }
                        });
                    }
                }
                else
                {
                    // First message — include all photos + the analysis prompt
                    var content = new List<ContentBase>();

                    // Each photo is base64-encoded into its own image block ahead of the text
                    // prompt. File names are ignored.
                    foreach (var (data, contentType, _) in photos)
                    {
                        // Content types are compared case-insensitively. 'image/jpg' is normalised
                        // to 'image/jpeg', and any unrecognised type, including non-image types,
                        // is labelled image/jpeg.
                        var mediaType = contentType.ToLowerInvariant() switch
                        {
                            "image/jpeg" or "image/jpg" => "image/jpeg",
                            "image/png" => "image/png",
                            "image/gif" => "image/gif",
                            "image/webp" => "image/webp",
                            _ => "image/jpeg"
                        };

                        content.Add(new ImageContent
                        {
                            Source = new ImageSource
                            {
                                MediaType = mediaType,
                                Data = Convert.ToBase64String(data)
                            }
                        });
                    }

                    // The text prompt follows the images within the same single user turn.
                    var userPrompt = BuildUserPrompt(request, costs, avgPowderCostPerLb);
                    content.Add(new TextContent { Text = userPrompt });

                    messages.Add(new Message
                    {
                        Role = RoleType.User,
                        Content = content
                    });
                }

                // The system prompt is rebuilt from context on every call, so company calibration
                // also applies on the follow-up round. MaxTokens caps the length of the reply.
                var parameters = new MessageParameters
                {
                    Model = "claude-sonnet-4-6",
                    MaxTokens = 1024,
                    SystemMessage = BuildSystemPrompt(context),
                    Messages = messages
                };

                string responseText;
                // The token cancels the API call after 60 seconds, and the resulting
                // OperationCanceledException is caught below as a timeout. The using block
                // disposes the source once the reply has arrived.
                using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(60)))
                {
                    var response = await client.Messages.GetClaudeMessageAsync(parameters, cts.Token);
                    // Text is taken from FirstMessage first, then from the first text block, then
                    // an empty string. An empty string then fails to parse and produces the
                    // 'unexpected response format' result.
                    responseText = response.FirstMessage?.Text
                        ?? response.Content.OfType<TextContent>().FirstOrDefault()?.Text
                        ?? "";
                }

                // Only the first 500 characters are logged, which keeps each log entry bounded.
                _logger.LogInformation("Claude AI response for quote analysis: {Response}", responseText.Length > 500 ? responseText[..500] : responseText);

                // Parse Claude's JSON response
                var result = ParseClaudeResponse(responseText);
                // A null result covers malformed JSON, a reply that is not JSON, and a literal
                // JSON null alike.
                if (result == null)
                {
                    return new AiAnalyzeItemResult
                    {
                        Success = false,
                        ErrorMessage = "AI returned an unexpected response format. Please try again."
                    };
                }

                // Build conversation history for potential follow-up
                var followUpRound = request.ConversationHistory?.Count > 0 ? 2 : 1;
                // followUpRound is 1 on a first call and 2 whenever history was sent. The history
                // is copied into a new list, so the caller's request list is not modified. New
                // turns go into the copy, which the caller must send back on the next round.
                var conversationHistory = new List<AiConversationTurn>(request.ConversationHistory ?? new List<AiConversationTurn>());

                // The user turn is recorded whenever the answer is non-null, even if it is blank.
                // It is recorded with a short 'Answer:' prefix rather than the fuller wording sent
                // to the model above.
                if (request.FollowUpAnswer != null)
                {
                    conversationHistory.Add(new AiConversationTurn { Role = "user", Content = $"Answer: {request.FollowUpAnswer}" });
                }
                // The raw reply text, including any code fences, is stored as the assistant turn.
                conversationHistory.Add(new AiConversationTurn { Role = "assistant", Content = responseText });

                // If the AI needs more info and we haven't hit the follow-up limit
                if (result.NeedsFollowUp && followUpRound < 2)
                {
                    // Only round 1 can return a question, so a customer is asked at most one
                    // follow-up. On round 2 the estimate is priced even if the model still sets
                    // needsFollowUp. No price is computed on this path.
                    return new AiAnalyzeItemResult
                    {
                        Success = true,
                        NeedsFollowUp = true,
                        FollowUpQuestion = result.FollowUpQuestion,
                        FollowUpRound = followUpRound,
                        ConversationHistory = conversationHistory
                    };
                }

                // Calculate a pricing preview using the company's current cost per lb
                var (unitPricePreview, linePricePreview, breakdown) = CalculatePricingPreview(result, request, costs, avgPowderCostPerLb);

                // CoverageSqFtPerLb and TransferEfficiency repeat the constants used inside
                // CalculatePricingPreview. Changing one place without the other would make these
                // reported figures disagree with the price.
                return new AiAnalyzeItemResult
                {
                    Success = true,
                    NeedsFollowUp = false,
                    Description = result.Description,
                    SurfaceAreaSqFt = result.SurfaceAreaSqFt,
                    Complexity = result.Complexity,
                    EstimatedMinutes = result.EstimatedMinutes,
                    AiReasoning = result.Reasoning,
                    Confidence = result.Confidence,
                    EstimatedUnitPrice = unitPricePreview,
                    EstimatedTotal = linePricePreview,
                    PowderCostPerLb = avgPowderCostPerLb,
                    CoverageSqFtPerLb = 30m,
                    TransferEfficiency = 65m,
                    ConversationHistory = conversationHistory,
                    Tags = result.Tags,
                    Breakdown = breakdown
                };
            }
            catch (OperationCanceledException)
            {
                // This handler must come before the general Exception handler, as C# requires for
                // a more specific type. It covers the 60-second cancellation set above.
                _logger.LogWarning("Claude AI request timed out after 60 seconds (quote analysis)");
                return new AiAnalyzeItemResult
                {
                    Success = false,
                    ErrorMessage = "The AI service did not respond in time. Please try again."
                };
            }
            catch (Exception ex)
            {
                // Any other failure inside the try block, including API and network errors, is
                // logged with its exception and returned as a generic failure rather than thrown.
                _logger.LogError(ex, "Error calling Claude AI for quote analysis");
                return new AiAnalyzeItemResult
                {
                    Success = false,
                    ErrorMessage = "The AI service encountered an error. Please try again."
                };
            }
        }

        /// <summary>
        /// Builds the text half of the first message. The material line falls back to 'Unknown',
        /// and the weight line falls back to 'Not provided' when the weight is null, zero or
        /// negative. Weight is formatted with no decimals, so 32.6 shows as 33 lbs.
        /// </summary>
        private static string BuildUserPrompt(AiAnalyzeItemRequest request, CompanyOperatingCosts costs, decimal avgPowderCostPerLb)
        {
            var materialLine = string.IsNullOrWhiteSpace(request.MaterialType)
                ? "- Material type: Unknown (infer from photo if possible)"
                : $"- Material type: {request.MaterialType}";

            var weightLine = request.EstimatedWeightLbs is { } w && w > 0
                ? $"- Estimated weight: {request.EstimatedWeightLbs:F0} lbs per piece — factor in heavy-handling time and extended heat-soak/cure accordingly"
                : "- Estimated weight: Not provided";

            // The prompt asks for area per single item. This matches CalculatePricingPreview,
            // which multiplies the rounded unit price by Quantity.
            return $@"Please analyze the item(s) in the photo(s) for powder coating estimation.

User-provided context:
- Reference dimension: {request.ReferenceDimension}
{materialLine}
{weightLine}
- Quantity to be coated: {request.Quantity} piece(s)
- Desired color/finish: {request.DesiredColor}
- Number of coating stages: {request.CoatCount}

Company operating costs for your reference:
- Labor rate: ${costs.StandardLaborRate}/hr
- Complexity multipliers — Simple: +{costs.ComplexitySimplePercent}%, Moderate: +{costs.ComplexityModeratePercent}%, Complex: +{costs.ComplexityComplexPercent}%, Extreme: +{costs.ComplexityExtremePercent}%

Estimate the surface area for ONE item. I will multiply by quantity later.
For estimatedMinutes, estimate ACTIVE LABOR time only (do NOT include oven cure/dwell — that is priced separately). Active labor for cast iron and similar materials includes: outgassing preheat setup time, aggressive sandblasting, heavy racking/unracking, masking, powder application, inspection. Oven dwell itself is not active labor.
Respond with the JSON object only.";
        }

        /// <summary>
        /// Any parse failure returns null instead of throwing, and AnalyzeItemAsync turns that null
        /// into a failed result.
        /// </summary>
        private static ClaudeQuoteResponse? ParseClaudeResponse(string rawText)
        {
            try
            {
                // Strip any markdown code fences if Claude accidentally included them
                var json = rawText.Trim();
                // Fences are stripped only when the reply starts with them. The slice keeps
                // everything from the first '{' to the last '}', dropping text before or after the
                // object. A reply that begins with plain prose is passed through as it is and
                // fails to parse.
                if (json.StartsWith("```"))
                {
                    var start = json.IndexOf('{');
                    var end = json.LastIndexOf('}');
                    if (start >= 0 && end > start)
                        json = json[start..(end + 1)];
                }

                // Case-insensitive matching lets the camelCase keys from the prompt bind to the
                // PascalCase properties of ClaudeQuoteResponse. Keys without a matching property
                // are ignored.
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                return JsonSerializer.Deserialize<ClaudeQuoteResponse>(json, options);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Prices one unit and the whole line from the model's estimate. Example: 10 sqft, 2 coats,
        /// powder at 10/lb, cast iron with 30 model minutes, labor at 60/hr, 20% markup, Moderate
        /// at 15%, no preheat. That gives 0.513 lb per coat, material 10.26, consumables 0.51,
        /// marked-up material 12.92, and labor raised to 90 minutes = 90.00. The subtotal is
        /// 102.92, the complexity charge 15.44, and the unit price 118.36.
        /// </summary>
        private static (decimal unitPrice, decimal linePrice, AiPricingBreakdown breakdown) CalculatePricingPreview(
            ClaudeQuoteResponse aiResult,
            AiAnalyzeItemRequest request,
            CompanyOperatingCosts costs,
            decimal avgPowderCostPerLb)
        {
            // Standard electrostatic powder coating: 30 sqft per lb at 65% transfer efficiency
            var powderLbsPerCoat = aiResult.SurfaceAreaSqFt > 0
                ? aiResult.SurfaceAreaSqFt / (30m * 0.65m)
                : 0m;

            // Each pound covers 19.5 usable sqft (30 × 0.65), so a zero or negative area gives no
            // powder cost. Consumables are then taken as 5% of this material cost.
            var materialCost = powderLbsPerCoat * request.CoatCount * avgPowderCostPerLb;
            var consumablesCost = materialCost * 0.05m;

            // Apply material handling floor minimum (e.g. cast iron = 90 min even for flat pieces)
            var materialFloor = GetMaterialMinimumMinutes(request.MaterialType);
            // The prompt asks the model for minutes per single item, so they are used as they are.
            var minutesPerPieceRaw = (decimal)aiResult.EstimatedMinutes;
            // The floor replaces the model's minutes only when the material has a floor and the
            // estimate falls below it. For example, galvanized with 35 model minutes is priced at
            // 50, while 60 minutes stays at 60.
            var minFloorApplied = materialFloor > 0 && minutesPerPieceRaw < materialFloor;
            var minutesPerPiece = minFloorApplied ? (decimal)materialFloor : minutesPerPieceRaw;

            // Labor is charged pro rata at the hourly rate, so 90 minutes at 60/hr gives 90.00.
            var laborCost = (minutesPerPiece / 60m) * costs.StandardLaborRate;

            // Oven dwell — defaults to 45 min if not configured on the company (safe conservative default)
            var ovenDwellMinutes = costs.DefaultOvenCycleMinutes > 0 ? costs.DefaultOvenCycleMinutes : 45;
            decimal ovenCost = 0m;

            // Preheat outgassing cycle — only when the AI flags the material as needing one
            int preheatMinutes = 0;
            decimal preheatCost = 0m;
            // Preheat is charged only when the model sets both requiresPreheat and a positive
            // duration, at the oven hourly rate; 45 minutes at 40/hr adds 30.00. Otherwise its
            // minutes and cost stay at 0 in the breakdown.
            if (aiResult.RequiresPreheat && aiResult.PreheatMinutes > 0)
            {
                preheatMinutes = aiResult.PreheatMinutes;
                preheatCost = ((decimal)preheatMinutes / 60m) * costs.OvenOperatingCostPerHour;
            }

            // Markup applies only to material and consumables, not to labor or preheat. The
            // complexity percentage below is then applied to this whole subtotal, labor included.
            var subtotalBeforeComplexity = (materialCost + consumablesCost)
                * (1m + costs.GeneralMarkupPercentage / 100m)
                + laborCost
                + preheatCost;

            // Apply complexity multiplier
            decimal complexityPercent = aiResult.Complexity switch
            {
                "Simple" => costs.ComplexitySimplePercent / 100m,
                "Moderate" => costs.ComplexityModeratePercent / 100m,
                "Complex" => costs.ComplexityComplexPercent / 100m,
                "Extreme" => costs.ComplexityExtremePercent / 100m,
                _ => 0m
            };

            // Complexity labels are matched exactly and case-sensitively, so a value such as
            // 'complex' or an empty string adds nothing.
            var complexityCharge = subtotalBeforeComplexity * complexityPercent;
            // This figure already includes both the markup and the complexity charge. After the
            // shop minimum it becomes the unit price.
            var subtotalBeforeMarkup = subtotalBeforeComplexity + complexityCharge;

            // General markup on material and consumables
            var markupAmount = (materialCost + consumablesCost) * (costs.GeneralMarkupPercentage / 100m);

            // Apply shop minimum charge if the subtotal is below the floor
            if (subtotalBeforeMarkup < costs.ShopMinimumCharge && costs.ShopMinimumCharge > 0)
                subtotalBeforeMarkup = costs.ShopMinimumCharge;

            // The shop minimum, when positive, raises the per-unit figure rather than the line
            // total, so 5 pieces with a minimum of 50 cost at least 250. Rounding to cents happens
            // before quantity is applied, and negative totals are clamped to zero.
            var suggestedUnitPrice = Math.Max(0m, Math.Round(subtotalBeforeMarkup, 2));
            // Quantity multiplies the already rounded unit price, so the line total equals the
            // displayed unit price times quantity.
            var suggestedLinePrice  = suggestedUnitPrice * request.Quantity;

            // Breakdown values are rounded for display only; the price above was computed from
            // unrounded intermediate values. MarkupAmount is a reported figure, since the markup
            // was already applied inside the subtotal.
            var breakdown = new AiPricingBreakdown
            {
                SurfaceAreaSqFt          = Math.Round(aiResult.SurfaceAreaSqFt, 2),
                PowderLbsPerCoat         = Math.Round(powderLbsPerCoat, 3),
                PowderCostPerLb          = Math.Round(avgPowderCostPerLb, 2),
                CoatCount                = request.CoatCount,
                MaterialCost             = Math.Round(materialCost, 2),
                ConsumablesCost          = Math.Round(consumablesCost, 2),
                EstimatedMinutes         = (int)Math.Round(minutesPerPiece),
                MaterialMinMinutes       = materialFloor,
                MinFloorApplied          = minFloorApplied,
                LaborRatePerHour         = costs.StandardLaborRate,
                LaborCost                = Math.Round(laborCost, 2),
                OvenCycleMinutes         = ovenDwellMinutes,
                OvenRatePerHour          = costs.OvenOperatingCostPerHour,
                OvenCost                 = Math.Round(ovenCost, 2),
                RequiresPreheat          = aiResult.RequiresPreheat,
                PreheatMinutes           = preheatMinutes,
                PreheatCost              = Math.Round(preheatCost, 2),
                SubtotalBeforeComplexity = Math.Round(subtotalBeforeComplexity, 2),
                Complexity               = aiResult.Complexity,
                ComplexityPercent        = Math.Round(complexityPercent * 100m, 1),
                ComplexityCharge         = Math.Round(complexityCharge, 2),
                SubtotalBeforeMarkup     = Math.Round(subtotalBeforeMarkup, 2),
                MarkupPercent            = costs.GeneralMarkupPercentage,
                MarkupAmount             = Math.Round(markupAmount, 2),
                UnitPrice                = suggestedUnitPrice,
                SimplePercent            = costs.ComplexitySimplePercent,
                ModeratePercent          = costs.ComplexityModeratePercent,
                ComplexPercent           = costs.ComplexityComplexPercent,
                ExtremePercent           = costs.ComplexityExtremePercent,
                CoverageSqFtPerLb        = 30m,
                TransferEfficiency       = 65.00m
            };

            return (suggestedUnitPrice, suggestedLinePrice, breakdown);
        }

        // Minimum active labor minutes PER PIECE for materials that need extra prep and handling,
        // so the estimate is never priced below the time such material takes.
        private static int GetMaterialMinimumMinutes(string? materialType)
        {
            // Null becomes an empty string and the text is lowercased, so matching ignores case.
            // The checks run in order and the first substring match wins; for example, 'Cast Iron,
            // galvanized' returns 90.
            var mat = (materialType ?? "").ToLowerInvariant();

            if (mat.Contains("cast iron"))    return 90; // outgassing preheat + aggressive blast + two-man handling
            if (mat.Contains("cast aluminum")) return 70; // outgassing preheat + conversion coat/etch primer
            if (mat.Contains("galvanized"))   return 50; // must strip or heavily blast zinc for adhesion
            if (mat.Contains("heavy steel"))  return 40; // two-man handling, heavier media blasting
            if (mat.Contains("wrought iron"))  return 75;

            // Standard steel, aluminum sheet/extrusion, stainless — no forced floor; trust the AI's estimate
            return 0;
        }

        /// <summary>
        /// The JSON the model is asked for in BaseSystemPrompt, read case-insensitively.
        /// </summary>
        private class ClaudeQuoteResponse { public string Description { get; set; } = string.Empty; public decimal SurfaceAreaSqFt { get; set; } public string Complexity { get; set; } = string.Empty; public int EstimatedMinutes { get; set; } public bool RequiresPreheat { get; set; } public int PreheatMinutes { get; set; } public string Confidence { get; set; } = string.Empty; public bool NeedsFollowUp { get; set; } public string? FollowUpQuestion { get; set; } public string? Reasoning { get; set; } public List<string>? Tags { get; set; } }
    }
}
