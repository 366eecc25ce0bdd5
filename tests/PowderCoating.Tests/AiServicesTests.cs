/*
 * Runs each AI-backed service end to end against the Anthropic endpoint that the test app's
 * settings point at. A test first posts the reply text with ReplyAsync, then resolves a service in
 * a request scope and calls it. It then reads back the recorded request bodies and picks the one
 * containing a fresh Guid marker placed in the input. Model, max tokens, system prompt and prompt
 * text are checked before the parsed result. The posted reply keeps answering until another
 * replaces it, and the recorded list grows across tests, so markers and before/after counts are
 * used instead of positions.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Application.DTOs.AI;
using PowderCoating.Application.DTOs.Scheduling;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;

namespace PowderCoating.Tests;

/// <summary>The AI jobs against the Anthropic stand-in, and their own checks.</summary>
[Collection(AppCollection.Name)]
public class AiServicesTests(AppFixture app)
{
    /// <summary>
    /// The model name every request must carry; SentAsync compares it on each body. Tests in
    /// AppCollection run one at a time under xUnit, so another test cannot replace a posted reply
    /// before the call that uses it.
    /// </summary>
    private const string Model = "claude-sonnet-4-6";

    /// <summary>
    /// Shop rates behind the worked prices below: labour 60 per hour, oven 40 per hour, 20 %
    /// markup, a 25 minimum, and complexity surcharges of 10, 20, 30 and 50 % from Simple to
    /// Extreme.
    /// </summary>
    private static readonly CompanyOperatingCosts Costs = new()
    {
        StandardLaborRate = 60m, OvenOperatingCostPerHour = 40m, GeneralMarkupPercentage = 20m, ShopMinimumCharge = 25m,
        ComplexitySimplePercent = 10m, ComplexityModeratePercent = 20m, ComplexityComplexPercent = 30m, ComplexityExtremePercent = 50m,
    };

    [Fact]
    public async Task PhotoQuote_SendsPhotosPromptAndCompanyContext_PricesTheReply()
    {
        // The marker rides in ReferenceDimension so this request can be found among all recorded
        // bodies.
        var marker = Guid.NewGuid().ToString("N");
        // Arbitrary bytes; only their base64 form is compared, so they need not be real images.
        byte[] png = [1, 2, 3, 4], heic = [5, 6, 7];
        // The reply is wrapped in a fenced json block, so the service must strip the fence before
        // parsing.
        await ReplyAsync("```json\n{\"description\":\"Cast iron grate\",\"surfaceAreaSqFt\":9.75,\"complexity\":\"Complex\",\"estimatedMinutes\":60,"
            + "\"requiresPreheat\":true,\"preheatMinutes\":45,\"confidence\":\"High\",\"needsFollowUp\":false,\"reasoning\":\"Ornate.\",\"tags\":[\"ornamental\"]}\n```");
        var request = new AiAnalyzeItemRequest
        {
            ReferenceDimension = "24 in across " + marker, MaterialType = "Cast Iron", EstimatedWeightLbs = 35m,
            Quantity = 2, DesiredColor = "Gloss Black", CoatCount = 2,
        };
        // ProfileText and the accepted example appear in the system prompt, not in the user
        // message.
        var context = new CompanyAiContext
        {
            ProfileText = "We blast everything.",
            AcceptedExamples = [new AiCalibrationExample { Description = "Rail section", Tags = "railing", SurfaceAreaSqFt = 12m, Complexity = "Moderate", EstimatedMinutes = 30, FinalUnitPrice = 85m }],
        };

        AiAnalyzeItemResult result;
        await using (var scope = app.RequestScope())
            result = await scope.ServiceProvider.GetRequiredService<IAiQuoteService>()
                .AnalyzeItemAsync(request, [(png, "IMAGE/PNG", "a.png"), (heic, "image/heic", "b.heic")], Costs, 10m, context);

        var sent = await SentAsync(marker, 1024);
        var system = sent.GetProperty("system").GetString()!;
        Assert.StartsWith("You are an expert powder coating estimator.", system);
        Assert.Contains("COMPANY-SPECIFIC CONTEXT — use this to calibrate your estimates for this particular shop:\nWe blast everything.", system.ReplaceLineEndings("\n"));
        Assert.Contains("- Rail section [railing]: 12.0 sqft, Moderate, 30 min, priced at $85.00/unit", system);
        var content = Assert.Single(sent.GetProperty("messages").EnumerateArray()).GetProperty("content");
        // Images come first, in the order given, then the prompt text: two photos plus one text
        // block make three.
        Assert.Equal(3, content.GetArrayLength());
        AssertImage(content[0], "image/png", png);
        AssertImage(content[1], "image/jpeg", heic);
        var prompt = content[2].GetProperty("text").GetString()!;
        Assert.Contains("- Material type: Cast Iron\n- Estimated weight: 35 lbs per piece", prompt.ReplaceLineEndings("\n"));
        Assert.Contains("- Quantity to be coated: 2 piece(s)", prompt);
        Assert.Contains("- Number of coating stages: 2", prompt);
        Assert.Contains("- Labor rate: $60/hr", prompt);

        // By hand: powder 9.75 / (30 × 0.65) = 0.5 lb per coat; material 0.5 × 2 coats × $10 = 10, consumables 0.50;
        // 60 minutes per piece, raised to the cast-iron floor of 90 → labour 90 min × $60/h = 90;
        // preheat 45 min × $40/h = 30; (10.50 × 1.20) + 90 + 30 = 132.60; Complex 30 % = 39.78 → unit 172.38, × 2 = 344.76.
        Assert.True(result.Success, result.ErrorMessage);
        Assert.False(result.NeedsFollowUp);
        Assert.Equal(("Cast iron grate", 9.75m, "Complex", 60, "High"), (result.Description, result.SurfaceAreaSqFt, result.Complexity, result.EstimatedMinutes, result.Confidence));
        Assert.Equal(["ornamental"], result.Tags!);
        var b = result.Breakdown!;
        // Consumables come to 5 % of material: 10 × 0.05 = 0.50.
        Assert.Equal((0.5m, 10m, 0.5m), (b.PowderLbsPerCoat, b.MaterialCost, b.ConsumablesCost));
        // The reply's 60 minutes lose to the cast-iron floor of 90, so EstimatedMinutes reports
        // the floor and MinFloorApplied is set.
        Assert.Equal((90, 90, true, 90m), (b.EstimatedMinutes, b.MaterialMinMinutes, b.MinFloorApplied, b.LaborCost));
        // OvenCycleMinutes mirrors the 45 preheat minutes while OvenCost stays 0, so the oven is
        // paid for only through PreheatCost.
        Assert.Equal((true, 45, 30m, 45, 0m), (b.RequiresPreheat, b.PreheatMinutes, b.PreheatCost, b.OvenCycleMinutes, b.OvenCost));
        // MarkupAmount is 20 % of materials plus consumables only (10.50 × 0.20 = 2.10), and it is
        // already inside the 132.60 subtotal.
        Assert.Equal((132.6m, 30m, 39.78m, 2.1m), (b.SubtotalBeforeComplexity, b.ComplexityPercent, b.ComplexityCharge, b.MarkupAmount));
        // SubtotalBeforeMarkup holds the same 172.38 as UnitPrice, since the markup was applied
        // earlier and to materials only.
        Assert.Equal((172.38m, 172.38m, 172.38m, 344.76m), (b.SubtotalBeforeMarkup, b.UnitPrice, result.EstimatedUnitPrice, result.EstimatedTotal));
    }

    [Fact]
    public async Task PhotoQuote_FollowUpQuestion_ThenSecondRoundReplaysConversation_AndIsPricedAtShopMinimum()
    {
        var marker = Guid.NewGuid().ToString("N");
        // The marker lives only in the model's question. Only the second request, which replays
        // that reply, contains it, so SentAsync finds exactly one body.
        var question = "Is the aluminum sheet anodized? " + marker;
        var firstReply = $"{{\"description\":\"Panel\",\"surfaceAreaSqFt\":2,\"complexity\":\"Simple\",\"estimatedMinutes\":5,\"confidence\":\"Low\",\"needsFollowUp\":true,\"followUpQuestion\":\"{question}\"}}";
        var request = new AiAnalyzeItemRequest { ReferenceDimension = "12 in", MaterialType = "Aluminum sheet", Quantity = 3, CoatCount = 1 };
        byte[] photo = [9, 9, 9];

        await using var scope = app.RequestScope();
        var service = scope.ServiceProvider.GetRequiredService<IAiQuoteService>();
        await ReplyAsync(firstReply);
        var first = await service.AnalyzeItemAsync(request, [(photo, "image/jpeg", "p.jpg")], Costs, 10m);

        Assert.True(first.Success, first.ErrorMessage);
        Assert.True(first.NeedsFollowUp);
        Assert.Equal((question, 1), (first.FollowUpQuestion, first.FollowUpRound));
        Assert.Null(first.Breakdown);
        // The history holds only the model's raw reply, not the opening prompt with its photo.
        Assert.Equal([("assistant", firstReply)], first.ConversationHistory.Select(t => (t.Role, t.Content)));

        // A second question is not allowed: round 2 is priced whatever the reply says.
        var secondReply = "{\"description\":\"Anodized panel\",\"surfaceAreaSqFt\":1.95,\"complexity\":\"Simple\",\"estimatedMinutes\":6,\"requiresPreheat\":true,\"preheatMinutes\":0,\"confidence\":\"Medium\",\"needsFollowUp\":true}";
        await ReplyAsync(secondReply);
        // Round two passes the first history and the answer back on the same request object, with
        // the same photo.
        request.ConversationHistory = first.ConversationHistory;
        request.FollowUpAnswer = "Yes, anodized";
        var second = await service.AnalyzeItemAsync(request, [(photo, "image/jpeg", "p.jpg")], Costs, 10m);

        var messages = (await SentAsync(marker, 1024)).GetProperty("messages");
        // Only two messages go out in round two: the replayed assistant turn and the answer text.
        // The photo and the original prompt are not resent.
        Assert.Equal(2, messages.GetArrayLength());
        Assert.Equal(("assistant", firstReply), (messages[0].GetProperty("role").GetString(), Assert.Single(messages[0].GetProperty("content").EnumerateArray()).GetProperty("text").GetString()));
        Assert.Equal(("user", "Answer to your question: Yes, anodized\n\nPlease now provide your final estimate as JSON."),
            (messages[1].GetProperty("role").GetString(), Assert.Single(messages[1].GetProperty("content").EnumerateArray()).GetProperty("text").GetString()));

        // By hand: 1.95 / 19.5 = 0.1 lb × $10 = 1.00, consumables 0.05; 6 min per piece (no floor) → $6.00;
        // preheat flagged with 0 minutes costs nothing; 1.05 × 1.20 + 6 = 7.26; Simple 10 % → 7.986, below the $25 shop minimum.
        Assert.True(second.Success, second.ErrorMessage);
        Assert.False(second.NeedsFollowUp);
        var b = second.Breakdown!;
        Assert.Equal((6, false, 6m, 0m, 7.26m), (b.EstimatedMinutes, b.MinFloorApplied, b.LaborCost, b.PreheatCost, b.SubtotalBeforeComplexity));
        // The 7.986 unit price is lifted to the 25 shop minimum, so the total is 25 × 3 pieces =
        // 75.
        Assert.Equal((25m, 75m), (second.EstimatedUnitPrice, second.EstimatedTotal));
        Assert.Equal(["assistant", "user", "assistant"], second.ConversationHistory.Select(t => t.Role));
        // The stored user turn is the short "Answer: ..." form, not the longer text actually sent.
        Assert.Equal(("Answer: Yes, anodized", secondReply), (second.ConversationHistory[1].Content, second.ConversationHistory[2].Content));
    }

    [Fact]
    public async Task OvenBatchSchedule_SendsQueueAndOvens_FillsDefaultsInTheBatches()
    {
        var marker = Guid.NewGuid().ToString("N");
        // Batch one omits a name and gives cycle minutes 0 and utilisation null. Batch two omits
        // the oven name and the items. The assertions below show which of these gaps are filled
        // and how.
        await ReplyAsync("{\"batches\":[{\"ovenId\":7,\"ovenName\":\"Big Oven\",\"suggestedStartTime\":\"07:00\",\"estimatedCycleMinutes\":0,\"estimatedSqFt\":40.5,"
            + "\"capacityUtilization\":null,\"primaryColorName\":\"Gloss Black\",\"rationale\":\"Same colour.\",\"items\":[{\"jobId\":11,\"jobItemId\":21,\"jobItemCoatId\":31,"
            + "\"jobNumber\":\"J-1\",\"description\":\"Rail\",\"surfaceAreaSqFt\":20.25,\"coatPassNumber\":1,\"coatName\":\"Top\"}]},"
            + "{\"batchName\":\"Rush run\",\"ovenId\":7,\"suggestedStartTime\":\"09:30\",\"estimatedCycleMinutes\":60,\"capacityUtilization\":0.5}],"
            + "\"summary\":\"Two batches.\",\"warnings\":[\"J-2 is overdue\"]}");
        // The marker sits in the first job's description, which is sent inside the prompt's job
        // list.
        var request = new BatchSchedulingRequest
        {
            ScheduleFromDate = new DateTime(2026, 3, 2), OptimizationGoal = "minimize_lateness",
            Ovens = [new SchedulingOvenInfo { OvenId = 7, OvenName = "Big Oven", MaxLoadSqFt = 120m, OvenCycleMinutes = 45 }],
            Jobs =
            [
                new SchedulingJobItem { JobId = 11, JobItemId = 21, JobItemCoatId = 31, JobNumber = "J-1", Description = "Rail " + marker, SurfaceAreaSqFt = 20.25m, Quantity = 2, TotalSqFt = 40.5m, Sequence = 1, CoatName = "Top", Priority = "Normal" },
                new SchedulingJobItem { JobId = 12, JobItemId = 22, JobItemCoatId = 32, JobNumber = "J-2", Description = "Gate", SurfaceAreaSqFt = 30m, Quantity = 1, TotalSqFt = 30m, Sequence = 1, CoatName = "Top", Priority = "Rush" },
            ],
        };

        BatchScheduleSuggestion result;
        await using (var scope = app.RequestScope())
            result = await scope.ServiceProvider.GetRequiredService<IAiSchedulingService>().SuggestBatchesAsync(request);

        var sent = await SentAsync(marker, 4096);
        Assert.StartsWith("You are an expert powder coating shop scheduler", sent.GetProperty("system").GetString());
        var prompt = OnlyText(sent);
        // The schedule date goes out as year-month-day.
        Assert.Contains("Scheduling date: 2026-03-02", prompt);
        Assert.Contains("Optimization goal: minimize_lateness", prompt);
        // Ovens are serialised compactly while jobs are indented. That is why the oven text has no
        // space after the colon and the job text has one.
        Assert.Contains("\"OvenName\":\"Big Oven\",\"MaxLoadSqFt\":120", prompt);
        Assert.Contains("\"JobNumber\": \"J-2\"", prompt);

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(("Two batches.", "J-2 is overdue"), (result.Summary, Assert.Single(result.Warnings)));
        Assert.Equal(2, result.Batches.Count);
        var (one, two) = (result.Batches[0], result.Batches[1]);
        // Gaps are filled: the missing name becomes "Batch 1" by position, cycle minutes 0 fall
        // back to the oven's 45, null utilisation becomes 0, and ovenId becomes EquipmentId.
        Assert.Equal(("Batch 1", 7, "Big Oven", "07:00", 45, 0m, 40.5m), (one.BatchName, one.EquipmentId, one.OvenName, one.SuggestedStartTime, one.EstimatedCycleMinutes, one.CapacityUtilization, one.EstimatedSqFt));
        var item = Assert.Single(one.Items);
        // Priority is absent from the reply; "Normal" comes from the queued job with the same ids.
        Assert.Equal((11, 21, 31, "J-1", 1, "Top", "Normal"), (item.JobId, item.JobItemId, item.JobItemCoatId, item.JobNumber, item.CoatPassNumber, item.CoatName, item.Priority));
        // Batch two keeps its own name and 60 minutes. Its oven name is not looked up from ovenId
        // 7 and stays empty, and the missing items give an empty list.
        Assert.Equal(("Rush run", "", 60, 0.5m), (two.BatchName, two.OvenName, two.EstimatedCycleMinutes, two.CapacityUtilization));
        Assert.Empty(two.Items);
    }

    [Fact]
    public async Task ReceiptScan_ImageGoesAsImageBlock_PdfAsDocumentBlockToTheBaseUrl()
    {
        // Eight hex characters are enough here. The marker sits in the account name, which both
        // scans send.
        var marker = Guid.NewGuid().ToString("N")[..8];
        List<AccountSummary> accounts = [new AccountSummary { Id = 501, AccountNumber = "5100", Name = "Powder Supplies " + marker, AccountType = "Expense", AccountSubType = "CostOfGoods" }];
        // Arbitrary bytes, compared only in base64; the PDF text carries the marker too.
        byte[] image = [0x89, 0x50, 0x4E, 0x47], pdf = Encoding.ASCII.GetBytes("%PDF-1.4 " + marker);

        await using var scope = app.RequestScope();
        var service = scope.ServiceProvider.GetRequiredService<IAccountingAiService>();
        await ReplyAsync("```json\n{\"vendorName\":\"Prismatic Powders\",\"date\":\"2026-02-14\",\"total\":431.5,\"invoiceNumber\":\"PP-778\",\"lineItems\":["
            + "{\"description\":\"Gloss black 50 lb\",\"amount\":400,\"suggestedAccountId\":501,\"suggestedAccountName\":\"Powder Supplies\"},{\"description\":\"Freight\",\"amount\":31.5}]}\n```");
        // image/PNG is sent lowercased. The reply posted just before each scan answers that scan.
        var fromImage = await service.ScanReceiptAsync(image, "image/PNG", accounts);
        await ReplyAsync("{\"vendorName\":\"City Gas\",\"total\":88.1,\"lineItems\":[{\"description\":\"Gas\",\"amount\":88.1}]}");
        var fromPdf = await service.ScanReceiptAsync(pdf, "application/pdf", accounts);

        // SentAsync expects one body per marker, so the two bodies are collected here directly, in
        // the order they were sent.
        var sent = (await app.StandIn.GetFromJsonAsync<JsonElement>("/standin/sent?service=anthropic")).EnumerateArray()
            .Select(s => s.GetProperty("body")).Where(s => s.GetRawText().Contains(marker)).ToList();
        Assert.Equal(2, sent.Count);
        // An image goes out as an image block and a PDF as a document block. Each comes before the
        // text that lists the accounts in camelCase JSON.
        foreach (var (body, kind, mediaType, data) in new[] { (sent[0], "image", "image/png", image), (sent[1], "document", "application/pdf", pdf) })
        {
            Assert.Equal((Model, 1024), (body.GetProperty("model").GetString(), body.GetProperty("max_tokens").GetInt32()));
            Assert.StartsWith("You are a receipt/invoice scanner", body.GetProperty("system").GetString());
            var content = Assert.Single(body.GetProperty("messages").EnumerateArray()).GetProperty("content");
            Assert.Equal(kind, content[0].GetProperty("type").GetString());
            AssertSource(content[0], mediaType, data);
            Assert.Contains($"\"accountNumber\":\"5100\",\"name\":\"Powder Supplies {marker}\"", content[1].GetProperty("text").GetString());
        }

        Assert.True(fromImage.Success, fromImage.ErrorMessage);
        Assert.Equal(("Prismatic Powders", new DateTime(2026, 2, 14), 431.5m, "PP-778"), (fromImage.VendorName, fromImage.Date, fromImage.Total, fromImage.InvoiceNumber));
        // A line item without suggestedAccountId comes back with a null id rather than 0.
        Assert.Equal([("Gloss black 50 lb", 400m, (int?)501), ("Freight", 31.5m, null)], fromImage.LineItems.Select(l => (l.Description, l.Amount, l.SuggestedAccountId)));
        Assert.True(fromPdf.Success, fromPdf.ErrorMessage);
        Assert.Equal(("City Gas", 88.1m, "Gas"), (fromPdf.VendorName, fromPdf.Total, Assert.Single(fromPdf.LineItems).Description));
    }

    [Theory]
    [InlineData(30, "gentle and friendly")]
    [InlineData(60, "firm and professional")]
    [InlineData(61, "serious and direct")]
    public async Task ArFollowUpDraft_ToneFollowsDaysOverdue(int daysOverdue, string tone)
    {
        var customer = "Acme " + Guid.NewGuid().ToString("N");
        // The escaped line break in the reply JSON becomes a real line break in Body.
        await ReplyAsync("{\"subject\":\"Your overdue balance\",\"body\":\"Dear Acme,\\nPlease pay.\"}");
        var request = new ArFollowUpRequest
        {
            CustomerName = customer, CompanyName = "Shine Coating", AmountOwed = 1250.5m, DaysOverdue = daysOverdue,
            Invoices = [new ArInvoiceSummary { InvoiceNumber = "INV-1", Amount = 1000.5m, DaysOverdue = daysOverdue }, new ArInvoiceSummary { InvoiceNumber = "INV-2", Amount = 250m, DaysOverdue = 12 }],
        };

        ArFollowUpResult result;
        await using (var scope = app.RequestScope())
            result = await scope.ServiceProvider.GetRequiredService<IAccountingAiService>().DraftFollowUpEmailAsync(request);

        var sent = await SentAsync(customer, 1024);
        Assert.StartsWith("You are an accounts receivable specialist", sent.GetProperty("system").GetString());
        var prompt = OnlyText(sent);
        Assert.Contains($"Tone: {tone}", prompt);
        Assert.Contains("Total amount owed: $1250.50", prompt);
        // Amounts use two decimals and no thousands separator, so 1000.5 becomes $1000.50.
        Assert.Contains($"- Invoice INV-1: $1000.50 ({daysOverdue} days overdue)", prompt);
        Assert.Contains("- Invoice INV-2: $250.00 (12 days overdue)", prompt);
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(("Your overdue balance", "Dear Acme,\nPlease pay."), (result.Subject, result.Body));
    }

    [Fact]
    public async Task AccountSuggestion_LeavesOutBlankVendor_ReadsSuggestionAndAlternatives()
    {
        var description = "Propane refill " + Guid.NewGuid().ToString("N");
        await ReplyAsync("{\"suggestedAccountId\":601,\"suggestedAccountName\":\"Utilities\",\"reasoning\":\"Fuel for the oven.\","
            + "\"alternatives\":[{\"accountId\":602,\"accountName\":\"Shop Supplies\",\"confidence\":0.6,\"reasoning\":\"Could be supplies.\"}]}");
        // A vendor of a single space counts as blank, so the prompt has no Vendor line at all.
        var request = new AccountSuggestionRequest
        {
            VendorName = " ", Description = description, Amount = 84.2m,
            AvailableAccounts = [new AccountSummary { Id = 601, AccountNumber = "6100", Name = "Utilities", AccountType = "Expense" }],
        };

        AccountSuggestionResult result;
        await using (var scope = app.RequestScope())
            result = await scope.ServiceProvider.GetRequiredService<IAccountingAiService>().SuggestAccountAsync(request);

        var sent = await SentAsync(description, 1024);
        Assert.StartsWith("You are an accounting expert", sent.GetProperty("system").GetString());
        var prompt = OnlyText(sent);
        Assert.DoesNotContain("Vendor:", prompt);
        // Description and Amount sit on consecutive lines, with the amount in two decimals: 84.2
        // becomes $84.20.
        Assert.Contains($"Description: {description}\nAmount: $84.20", prompt);
        // Accounts go into the prompt as camelCase JSON that includes the id.
        Assert.Contains("{\"id\":601,\"accountNumber\":\"6100\",\"name\":\"Utilities\"", prompt);
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal((601, "Utilities", "Fuel for the oven."), (result.SuggestedAccountId, result.SuggestedAccountName, result.Reasoning));
        var alternative = Assert.Single(result.Alternatives);
        Assert.Equal((602, "Shop Supplies", 0.6m), (alternative.AccountId, alternative.AccountName, alternative.Confidence));
    }

    [Fact]
    public async Task FinancialSummary_SendsTopEightCategoriesAndRevenueChange_LowerCasesSentiment()
    {
        var company = "Summary Co " + Guid.NewGuid().ToString("N");
        await ReplyAsync("{\"bullets\":[\"Revenue grew 20%.\",\"Expenses are steady.\"],\"sentiment\":\"Positive\"}");
        var request = new FinancialSummaryRequest
        {
            CompanyName = company, Period = "February 2026", TotalRevenue = 12000m, TotalExpenses = 8000m, NetIncome = 4000m,
            PriorMonthRevenue = 10000m, PriorMonthExpenses = 7500m, TotalArOutstanding = 3000m, ArOverdue30Days = 500m, OverdueInvoiceCount = 2,
            ExpensesByCategory = Enumerable.Range(1, 9).Select(i => new ExpenseCategorySummary { Category = "Cat" + i, Amount = i * 100m }).ToList(),
        };

        FinancialSummaryResult result;
        await using (var scope = app.RequestScope())
            result = await scope.ServiceProvider.GetRequiredService<IAccountingAiService>().GenerateFinancialSummaryAsync(request);

        var sent = await SentAsync(company, 1024);
        Assert.StartsWith("You are a financial advisor", sent.GetProperty("system").GetString());
        var prompt = OnlyText(sent);
        // Revenue change is (12000 − 10000) / 10000 = 20.0 %, shown with one decimal.
        Assert.Contains("Revenue Change vs Prior Month: 20.0%", prompt);
        Assert.Contains("- Amount Overdue >30 days: $500.00", prompt);
        Assert.Contains("[{\"category\":\"Cat9\",\"amount\":900}", prompt);
        Assert.Contains("{\"category\":\"Cat2\",\"amount\":200}]", prompt);
        Assert.DoesNotContain("\"Cat1\"", prompt);
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(["Revenue grew 20%.", "Expenses are steady."], result.Bullets);
        // Sentiment "Positive" is lowercased.
        Assert.Equal("positive", result.Sentiment);
    }

    [Fact]
    public async Task CashFlowForecast_SendsInvoicesBillsAndJobs_ReadsPeriodsAndOutlook()
    {
        var company = "Cash Co " + Guid.NewGuid().ToString("N");
        // next90Days is missing and next60Days has no keyItems. Both still come back as objects,
        // with zeros and an empty list, not null.
        await ReplyAsync("{\"next30Days\":{\"expectedInflows\":5000,\"expectedOutflows\":2000,\"netCashFlow\":3000,\"keyItems\":[\"INV-77 due\"]},"
            + "\"next60Days\":{\"expectedInflows\":8000,\"expectedOutflows\":6500,\"netCashFlow\":1500},\"insights\":[\"Bills cluster mid-month.\"],\"outlook\":\"TIGHT\"}");
        var request = new CashFlowForecastRequest
        {
            CompanyName = company, AsOfDate = new DateTime(2026, 3, 1),
            OpenInvoices = [new CashFlowInvoice { InvoiceNumber = "INV-77", CustomerName = "Acme", AmountDue = 5000m }],
            OpenBills = [new CashFlowBill { BillNumber = "B-9", VendorName = "Gas Co", AmountDue = 2000m }],
            ActiveJobs = [new CashFlowJob { JobNumber = "J-5", CustomerName = "Acme", EstimatedValue = 3000m, Status = "InProgress" }],
        };

        CashFlowForecastResult result;
        await using (var scope = app.RequestScope())
            result = await scope.ServiceProvider.GetRequiredService<IAccountingAiService>().GenerateCashFlowForecastAsync(request);

        var sent = await SentAsync(company, 1500);
        Assert.StartsWith("You are a cash flow analyst", sent.GetProperty("system").GetString());
        var prompt = OnlyText(sent);
        // Invoices, bills and jobs are sent as compact JSON with PascalCase names, unlike the
        // camelCase accounts in the receipt and suggestion prompts.
        Assert.Contains("[{\"InvoiceNumber\":\"INV-77\",\"CustomerName\":\"Acme\",\"AmountDue\":5000", prompt);
        Assert.Contains("[{\"BillNumber\":\"B-9\",\"VendorName\":\"Gas Co\",\"AmountDue\":2000", prompt);
        Assert.Contains("[{\"JobNumber\":\"J-5\"", prompt);
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal((5000m, 2000m, 3000m, "INV-77 due"), (result.Next30Days.ExpectedInflows, result.Next30Days.ExpectedOutflows, result.Next30Days.NetCashFlow, Assert.Single(result.Next30Days.KeyItems)));
        Assert.Equal((1500m, 0), (result.Next60Days.NetCashFlow, result.Next60Days.KeyItems.Count));
        Assert.Equal(0m, result.Next90Days.ExpectedInflows);
        // Outlook "TIGHT" is lowercased to "tight".
        Assert.Equal(("Bills cluster mid-month.", "tight"), (Assert.Single(result.Insights), result.Outlook));
    }

    [Fact]
    public async Task AnomalyDetection_SendsBillsHistoryAndTrends_CountsFlagsBySeverity()
    {
        var company = "Audit Co " + Guid.NewGuid().ToString("N");
        // Severities arrive in mixed case and one is missing. The result lowercases them and fills
        // the missing one as warning.
        await ReplyAsync("{\"flags\":[{\"type\":\"duplicate\",\"severity\":\"CRITICAL\",\"title\":\"Possible double bill\",\"billNumber\":\"B-1\"},"
            + "{\"type\":\"amount_spike\",\"title\":\"Spike\"},{\"type\":\"unusual_vendor\",\"severity\":\"info\",\"title\":\"New vendor\"}]}");
        var request = new AnomalyDetectionRequest
        {
            CompanyName = company,
            RecentBills = [new AnomalyBill { BillNumber = "B-1", VendorInvoiceNumber = "V-1", VendorName = "Gas Co", Amount = 900m, BillDate = new DateTime(2026, 2, 3) }],
            VendorHistory = [new AnomalyVendorHistory { VendorName = "Gas Co", AverageBillAmount = 300m, BillCount = 6 }],
            AccountTrends = [new AnomalyAccountTrend { AccountName = "Utilities", ThisMonthSpend = 1200m, AverageMonthlySpend = 600m }],
        };

        AnomalyDetectionResult result;
        await using (var scope = app.RequestScope())
            result = await scope.ServiceProvider.GetRequiredService<IAccountingAiService>().DetectAnomaliesAsync(request);

        var sent = await SentAsync(company, 1500);
        Assert.StartsWith("You are an accounting auditor", sent.GetProperty("system").GetString());
        var prompt = OnlyText(sent);
        Assert.Contains("\"BillNumber\":\"B-1\",\"VendorInvoiceNumber\":\"V-1\",\"VendorName\":\"Gas Co\",\"Amount\":900", prompt);
        Assert.Contains("\"AverageBillAmount\":300", prompt);
        Assert.Contains("\"ThisMonthSpend\":1200", prompt);
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(["critical", "warning", "info"], result.Flags.Select(f => f.Severity));
        Assert.Equal(("duplicate", "B-1"), (result.Flags[0].Type, result.Flags[0].BillNumber));
        // The counts are taken from the normalised severities: one of each.
        Assert.Equal((1, 1, 1), (result.CriticalCount, result.WarningCount, result.InfoCount));
    }

    [Fact]
    public async Task HelpChat_KeepsTheLastTwentyMessages_AndReturnsTheReplyText()
    {
        var question = "How do I add a customer? " + Guid.NewGuid().ToString("N");
        await ReplyAsync("Open Customers and choose New.");
        // 24 alternating messages, starting with a user message. Only the last 20 (messages 4 to
        // 23) are sent, followed by the new question, 21 in all.
        var history = Enumerable.Range(0, 24).Select(i => new AiHelpMessage { Role = i % 2 == 0 ? "user" : "assistant", Content = "message " + i }).ToList();

        string reply;
        await using (var scope = app.RequestScope())
            reply = await scope.ServiceProvider.GetRequiredService<IAiHelpService>().SendMessageAsync(history, question, "You help shop staff.");

        var sent = await SentAsync(question, 1024);
        // The caller's system prompt is passed through unchanged.
        Assert.Equal("You help shop staff.", sent.GetProperty("system").GetString());
        var messages = sent.GetProperty("messages").EnumerateArray()
            .Select(m => (m.GetProperty("role").GetString(), Assert.Single(m.GetProperty("content").EnumerateArray()).GetProperty("text").GetString())).ToList();
        Assert.Equal(21, messages.Count);
        Assert.Equal(("user", "message 4"), messages[0]);
        Assert.Equal(("assistant", "message 23"), messages[19]);
        Assert.Equal(("user", question), messages[20]);
        // A plain-text reply is returned as it is, with no JSON parsing.
        Assert.Equal("Open Customers and choose New.", reply);
    }

    [Fact]
    public async Task NoApiKey_EveryServiceAnswersNotConfigured_AndSendsNothing()
    {
        // Counted before the keyless host exists, so any request it sent would raise the count.
        var before = await AnthropicCountAsync();
        // A second host built with an empty API key; the shared host and its setting are
        // untouched.
        using var noKey = app.WithWebHostBuilder(b => b.UseSetting("AI:Anthropic:ApiKey", ""));
        await using var scope = noKey.Services.CreateAsyncScope();
        var services = scope.ServiceProvider;
        var accounting = services.GetRequiredService<IAccountingAiService>();
        const string notConfigured = "Anthropic API key is not configured.";

        // The quote and scheduling services add a settings hint to their message and the
        // accounting ones do not. The help service returns a friendly sentence instead of an
        // error.
        var quote = await services.GetRequiredService<IAiQuoteService>().AnalyzeItemAsync(new AiAnalyzeItemRequest { Quantity = 1, CoatCount = 1 }, [], Costs, 10m);
        Assert.Equal((false, "Anthropic API key is not configured. Add AI:Anthropic:ApiKey to appsettings.json."), (quote.Success, quote.ErrorMessage));
        var schedule = await services.GetRequiredService<IAiSchedulingService>().SuggestBatchesAsync(new BatchSchedulingRequest { Jobs = [new SchedulingJobItem()] });
        Assert.Equal((false, "Anthropic API key is not configured. Add AI:Anthropic:ApiKey to appsettings.json."), (schedule.Success, schedule.ErrorMessage));
        Assert.Equal(notConfigured, (await accounting.ScanReceiptAsync([1], "image/png", [])).ErrorMessage);
        Assert.Equal(notConfigured, (await accounting.DraftFollowUpEmailAsync(new ArFollowUpRequest())).ErrorMessage);
        Assert.Equal(notConfigured, (await accounting.SuggestAccountAsync(new AccountSuggestionRequest())).ErrorMessage);
        Assert.Equal(notConfigured, (await accounting.GenerateFinancialSummaryAsync(new FinancialSummaryRequest())).ErrorMessage);
        Assert.Equal(notConfigured, (await accounting.GenerateCashFlowForecastAsync(new CashFlowForecastRequest())).ErrorMessage);
        Assert.Equal(notConfigured, (await accounting.DetectAnomaliesAsync(new AnomalyDetectionRequest())).ErrorMessage);
        Assert.Equal("The AI Help Assistant is not configured yet. Please contact your system administrator.",
            await services.GetRequiredService<IAiHelpService>().SendMessageAsync([], "Hello", "System"));
        // An unchanged count shows that no unconfigured service sent a request.
        Assert.Equal(before, await AnthropicCountAsync());
    }

    [Fact]
    public async Task UnexpectedReplies_AndAnEmptyQueue_GiveTheServicesOwnErrors()
    {
        await using var scope = app.RequestScope();
        var quote = scope.ServiceProvider.GetRequiredService<IAiQuoteService>();
        var scheduling = scope.ServiceProvider.GetRequiredService<IAiSchedulingService>();
        var accounting = scope.ServiceProvider.GetRequiredService<IAccountingAiService>();
        var jobs = new BatchSchedulingRequest { Jobs = [new SchedulingJobItem { JobNumber = "J-1" }] };

        var before = await AnthropicCountAsync();
        // An empty queue is refused before any request is sent, as the unchanged count below
        // shows.
        var empty = await scheduling.SuggestBatchesAsync(new BatchSchedulingRequest());
        Assert.Equal((false, "No jobs in the queue to schedule."), (empty.Success, empty.ErrorMessage));
        Assert.Equal(before, await AnthropicCountAsync());

        // This one reply answers all three calls below, since a posted reply stays until it is
        // replaced.
        await ReplyAsync("Sorry, I cannot estimate this item from these photos.");
        var prose = await quote.AnalyzeItemAsync(new AiAnalyzeItemRequest { Quantity = 1, CoatCount = 1 }, [([1], "image/png", "x.png")], Costs, 10m);
        Assert.Equal((false, "AI returned an unexpected response format. Please try again."), (prose.Success, prose.ErrorMessage));
        var proseSchedule = await scheduling.SuggestBatchesAsync(jobs);
        Assert.False(proseSchedule.Success);
        // Scheduling puts its parse-error prefix before the exception text, so only the start of
        // the message is fixed.
        Assert.StartsWith("Failed to parse AI response: ", proseSchedule.ErrorMessage);
        // For prose, the account suggestion gives a generic error. For the JSON null below, it
        // reports a parse failure instead.
        Assert.Equal("An error occurred while suggesting an account.", (await accounting.SuggestAccountAsync(new AccountSuggestionRequest())).ErrorMessage);

        // The literal JSON null parses but yields no object, and each service reports that in its
        // own words.
        await ReplyAsync("null");
        Assert.Equal("AI returned an unexpected response format. Please try again.",
            (await quote.AnalyzeItemAsync(new AiAnalyzeItemRequest { Quantity = 1, CoatCount = 1 }, [], Costs, 10m)).ErrorMessage);
        Assert.Equal("AI returned an unexpected format.", (await scheduling.SuggestBatchesAsync(jobs)).ErrorMessage);
        Assert.Equal("Could not parse AI response.", (await accounting.SuggestAccountAsync(new AccountSuggestionRequest())).ErrorMessage);
        Assert.Equal("Could not parse AI response.", (await accounting.ScanReceiptAsync([1], "application/pdf", [])).ErrorMessage);
    }

    /// <summary>
    /// Sets the text the endpoint answers with. A failing post fails the test at once rather than
    /// at a later assertion.
    /// </summary>
    private async Task ReplyAsync(string text) =>
        (await app.StandIn.PostAsync("/standin/anthropic/reply", new StringContent(text))).EnsureSuccessStatusCode();

    /// <summary>
    /// Counts every recorded Anthropic request from all tests, so the number means something only
    /// as a before/after difference.
    /// </summary>
    private async Task<int> AnthropicCountAsync() =>
        (await app.StandIn.GetFromJsonAsync<JsonElement>("/standin/sent?service=anthropic")).GetArrayLength();

    /// <summary>The one request body the stand-in received that carries the marker, after checking model and max tokens.</summary>
    private async Task<JsonElement> SentAsync(string marker, int maxTokens)
    {
        // Matching on the raw JSON works because hex markers need no escaping. Assert.Single fails
        // if the marker appears in no body or in more than one.
        var bodies = (await app.StandIn.GetFromJsonAsync<JsonElement>("/standin/sent?service=anthropic")).EnumerateArray()
            .Select(s => s.GetProperty("body")).Where(s => s.GetRawText().Contains(marker)).ToList();
        var body = Assert.Single(bodies);
        Assert.Equal((Model, maxTokens), (body.GetProperty("model").GetString(), body.GetProperty("max_tokens").GetInt32()));
        return body;
    }

    private static string OnlyText(JsonElement body)
    {
        // Requires exactly one user message with one content block. Line endings are normalised so
        // expected texts can use a bare newline.
        var message = Assert.Single(body.GetProperty("messages").EnumerateArray());
        Assert.Equal("user", message.GetProperty("role").GetString());
        return Assert.Single(message.GetProperty("content").EnumerateArray()).GetProperty("text").GetString()!.ReplaceLineEndings("\n");
    }

    private static void AssertImage(JsonElement block, string mediaType, byte[] data)
    {
        Assert.Equal("image", block.GetProperty("type").GetString());
        AssertSource(block, mediaType, data);
    }

    /// <summary>
    /// The source must be base64 with the given media type and exactly the original bytes.
    /// </summary>
    private static void AssertSource(JsonElement block, string mediaType, byte[] data)
    {
        var source = block.GetProperty("source");
        Assert.Equal(("base64", mediaType, Convert.ToBase64String(data)),
            (source.GetProperty("type").GetString(), source.GetProperty("media_type").GetString(), source.GetProperty("data").GetString()));
    }
}
