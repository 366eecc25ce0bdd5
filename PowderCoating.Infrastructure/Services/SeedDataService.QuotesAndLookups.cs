/*
 * Seeds starter data for the powder-coating app: per-company inventory categories, prep services
 * and 75 demo quotes, plus manufacturer URL patterns and release notes that take no company. Each
 * method first checks what already exists and returns 0 when it skips; otherwise it returns the
 * number of rows it added in one SaveChangesAsync. Quote seeding reads rows that other seeding
 * creates, namely the company's quote status lookups and its commercial customers, and returns 0
 * if either is missing, so those must be seeded first. The per-company methods are private to the
 * partial class, while the manufacturer and release-note methods are public.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

public partial class SeedDataService : ISeedDataService
{
    /// <summary>
    /// Adds whichever of the nine standard inventory categories the company lacks and returns how
    /// many it added. POWDER and PRIMER are the only entries flagged IsCoating.
    /// </summary>
    private async Task<int> SeedInventoryCategoryLookupsAsync(Company company)
    {
        // Soft-deleted rows are excluded by the predicate and not by the query filter. Deleted
        // categories therefore don't count toward the nine.
        var existingCount = await _context.Set<InventoryCategoryLookup>()
            .IgnoreQueryFilters()
            .CountAsync(c => c.CompanyId == company.Id && !c.IsDeleted);

        // Nine is the size of the list below. A company with one to eight categories gets only the
        // codes it lacks.
        if (existingCount >= 9) return 0;

        // DisplayOrder runs 1 to 9 in list order, and every entry is active and not
        // system-defined.
        var categories = new List<InventoryCategoryLookup>
        {
            new() { CategoryCode = "POWDER", DisplayName = "Powder", DisplayOrder = 1, Description = "Powder coating materials", IsActive = true, IsSystemDefined = false, IsCoating = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { CategoryCode = "PRIMER", DisplayName = "Primer", DisplayOrder = 2, Description = "Primer coatings", IsActive = true, IsSystemDefined = false, IsCoating = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { CategoryCode = "CLEANER", DisplayName = "Cleaner", DisplayOrder = 3, Description = "Cleaning solutions and materials", IsActive = true, IsSystemDefined = false, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { CategoryCode = "MASKING", DisplayName = "Masking Supplies", DisplayOrder = 4, Description = "Masking tape, plugs, and supplies", IsActive = true, IsSystemDefined = false, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { CategoryCode = "ABRASIVE", DisplayName = "Abrasive Media", DisplayOrder = 5, Description = "Sandblasting and abrasive materials", IsActive = true, IsSystemDefined = false, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { CategoryCode = "CHEMICAL", DisplayName = "Chemicals", DisplayOrder = 6, Description = "Chemical supplies and solutions", IsActive = true, IsSystemDefined = false, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { CategoryCode = "CONSUMABLE", DisplayName = "Consumables", DisplayOrder = 7, Description = "General consumable supplies", IsActive = true, IsSystemDefined = false, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { CategoryCode = "TOOL", DisplayName = "Tools", DisplayOrder = 8, Description = "Tools and equipment supplies", IsActive = true, IsSystemDefined = false, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { CategoryCode = "OTHER", DisplayName = "Other", DisplayOrder = 9, Description = "Other miscellaneous inventory items", IsActive = true, IsSystemDefined = false, CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        };

        // The unique index on (CompanyId, CategoryCode) counts soft-deleted rows, so their codes
        // are left out too.
        var existingCodes = await _context.Set<InventoryCategoryLookup>().IgnoreQueryFilters()
            .Where(c => c.CompanyId == company.Id).Select(c => c.CategoryCode).ToListAsync();
        // Example: if all nine codes exist but two are soft-deleted, the count above is seven,
        // this removes every entry, and the method saves nothing new and returns 0. The gate above
        // counts rows of any code, so nine custom categories also stop seeding even when none of
        // these codes exist.
        categories.RemoveAll(c => existingCodes.Contains(c.CategoryCode));

        await _context.Set<InventoryCategoryLookup>().AddRangeAsync(categories);
        await _context.SaveChangesAsync();
        // The count is taken after the removal, so it reports only newly added rows.
        return categories.Count;
    }

    /// <summary>
    /// Adds the eight default prep services only when the company has no prep service that isn't
    /// soft-deleted. It never tops up a partial set.
    /// </summary>
    private async Task<int> SeedPrepServicesAsync(Company company)
    {
        var existingCount = await _context.Set<PrepService>()
            .IgnoreQueryFilters()
            .CountAsync(s => s.CompanyId == company.Id && !s.IsDeleted);

        // There is no per-name check here, unlike the category seeding. A company whose prep
        // services are all soft-deleted gets all eight again, beside the deleted rows.
        if (existingCount > 0) return 0;

        var services = new List<PrepService>
        {
            new() { ServiceName = "Sandblasting", Description = "Abrasive blasting to remove rust, old coatings, and surface contaminants", DisplayOrder = 1, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { ServiceName = "Chemical Stripping", Description = "Chemical bath or application to strip existing paint or coatings", DisplayOrder = 2, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { ServiceName = "Hand Sanding", Description = "Manual sanding to smooth surfaces and improve adhesion", DisplayOrder = 3, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { ServiceName = "Media Blasting", Description = "Blasting with glass beads, walnut shells, or other media for delicate surfaces", DisplayOrder = 4, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { ServiceName = "Iron Phosphate Wash", Description = "Chemical pre-treatment wash to improve powder adhesion and corrosion resistance", DisplayOrder = 5, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { ServiceName = "Degreasing", Description = "Solvent or aqueous cleaning to remove oils, grease, and shop soils", DisplayOrder = 6, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { ServiceName = "Masking", Description = "Masking of threads, holes, or areas that must remain uncoated", DisplayOrder = 7, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new() { ServiceName = "Outgassing", Description = "Pre-bake cycle to release trapped gases from castings before coating", DisplayOrder = 8, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        };

        await _context.Set<PrepService>().AddRangeAsync(services);
        await _context.SaveChangesAsync();
        return services.Count;
    }

    /// <summary>
    /// Adds the shared manufacturer lookup patterns once for the whole database. The existence
    /// check has no company predicate, so a non-deleted pattern from any company makes this skip.
    /// </summary>
    public async Task<int> SeedManufacturerPatternsAsync()
    {
        var existingCount = await _context.Set<ManufacturerLookupPattern>()
            .IgnoreQueryFilters()
            .CountAsync(p => !p.IsDeleted);

        if (existingCount > 0) return 0;

        // Templates hold {partNumber} and/or {slug} placeholders, and SlugTransform names how the
        // slug is formed. Notes records which inputs each manufacturer needs. Every row is stored
        // with CompanyId 0.
        var patterns = new List<ManufacturerLookupPattern>
        {
            new()
            {
                ManufacturerName = "Prismatic Powders",
                Domain = "prismaticpowders.com",
                ProductUrlTemplate = "https://www.prismaticpowders.com/shop/powder-coating-colors/{partNumber}/{slug}",
                SlugTransform = "LowerHyphen",
                IsActive = true,
                Notes = "Requires both part number and color name",
                CompanyId = 0,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                ManufacturerName = "Columbia Coatings",
                Domain = "columbiacoatings.com",
                ProductUrlTemplate = "https://www.columbiacoatings.com/product/{slug}/",
                SlugTransform = "LowerHyphen",
                IsActive = true,
                Notes = "Color name slug only",
                CompanyId = 0,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                ManufacturerName = "All Powder Paints",
                Domain = "allpowderpaints.com",
                ProductUrlTemplate = "https://www.allpowderpaints.com/powder-coating-colors/{slug}/",
                SlugTransform = "LowerHyphen",
                IsActive = true,
                Notes = "Color name slug only",
                CompanyId = 0,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                ManufacturerName = "Tiger Drylac",
                Domain = "tiger-coatings.com",
                ProductUrlTemplate = "https://www.tiger-coatings.com/us-en/shop/show/{partNumber}",
                SlugTransform = "LowerHyphen",
                IsActive = true,
                Notes = "Part number required; normalize slashes to hyphens",
                CompanyId = 0,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                ManufacturerName = "Powder Buy The Pound",
                Domain = "powderbuythepound.com",
                ProductUrlTemplate = string.Empty,
                SlugTransform = "LowerHyphen",
                IsActive = true,
                Notes = "Complex slug; domain used for search URL selection only",
                CompanyId = 0,
                CreatedAt = DateTime.UtcNow
            }
        };

        await _context.Set<ManufacturerLookupPattern>().AddRangeAsync(patterns);
        await _context.SaveChangesAsync();
        return patterns.Count;
    }

    private async Task<int> SeedQuotesAsync(Company company)
    {
        // Any live quote for the company, seeded or user-made, stops this seeding.
        var existingCount = await _context.Set<Quote>()
            .IgnoreQueryFilters()
            .CountAsync(q => q.CompanyId == company.Id && !q.IsDeleted);

        if (existingCount > 0) return 0;

        // Resolve lookups
        var quoteStatuses = await _context.Set<QuoteStatusLookup>()
            .IgnoreQueryFilters()
            .Where(s => s.CompanyId == company.Id)
            .ToDictionaryAsync(s => s.StatusCode, s => s.Id);

        // Status codes map to ids here. ToDictionaryAsync throws if two rows share a StatusCode.
        // Every code GetQuoteStatusCode returns for i from 0 to 74 must be in this map, or the
        // indexer in the Quote initializer throws KeyNotFoundException.
        if (quoteStatuses.Count == 0) return 0;

        // Ordering by Id makes the round-robin below repeatable: quote i goes to customers[i %
        // count], so with four customers, quotes 0, 4, 8 and so on share the first one.
        var customers = await _context.Set<Customer>()
            .IgnoreQueryFilters()
            .Where(c => c.CompanyId == company.Id && c.IsCommercial && !c.IsDeleted)
            .OrderBy(c => c.Id)
            .ToListAsync();

        if (customers.Count == 0) return 0;

        // There is no ordering, so the database picks which matching user comes back. If the
        // company has no user, PreparedById stays null.
        var preparedByUser = await _userManager.Users
            .Where(u => u.CompanyId == company.Id)
            .FirstOrDefaultAsync();

        // now is read once, so the number prefix and every quote date come from the same instant.
        var now = DateTime.UtcNow;

        // Find next available quote number suffix for this month
        var prefix = $"QT-{now:yy}{now.Month:D2}-";
        // Numbers are matched on the prefix alone, across every company and including soft-deleted
        // quotes, so the sequence continues past any quote already numbered this month.
        var taken = await _context.Set<Quote>()
            .IgnoreQueryFilters()
            .Where(q => q.QuoteNumber.StartsWith(prefix))
            .Select(q => q.QuoteNumber)
            .ToListAsync();

        int maxSeq = 0;
        foreach (var qn in taken)
        {
            // The prefix is eight characters (QT-, then yyMM, then a hyphen), so characters 8 to
            // 11 hold the four-digit sequence. Example: QT-yyMM-0007 yields 7, so this run starts
            // at 0008. Numbers that are too short or have non-numeric suffixes are ignored.
            if (qn.Length >= 12 && int.TryParse(qn.Substring(8, 4), out var n) && n > maxSeq)
                maxSeq = n;
        }
        int nextSeq = maxSeq + 1;

        var quotes = new List<Quote>();

        for (int i = 0; i < 75; i++)
        {
            var customer = customers[i % customers.Count];
            var statusName = GetQuoteStatusCode(i);
            // This falls from 90 at i = 0 to 2 at i = 74 (74 × 1.2 = 88.8, truncated to 88), so
            // later quotes are newer. Each quote expires 30 days after its quote date.
            var quotedDaysAgo = 90 - (int)(i * 1.2);
            var quoteDate = now.AddDays(-quotedDaysAgo);
            var expirationDate = quoteDate.AddDays(30);
            // The template set repeats every seven quotes. Its array is indexed by modulo both
            // here and in the description, so it must be non-empty.
            var jobTemplates = GetQuoteJobTemplates(i % 7);
            // This gives one, two or three line items, repeating every three quotes.
            int itemCount = 1 + i % 3;

            // Build quote line items
            var items = new List<QuoteItem>();
            for (int j = 0; j < itemCount; j++)
            {
                var itemDesc = jobTemplates[(i + j) % jobTemplates.Length];
                // Each line takes spec index i + j, so lines of one quote read consecutive specs,
                // and quote i + 1's first line reuses quote i's second spec.
                var itemSpec = GetQuoteItemSpec(i + j);
                var finish = itemSpec.Item1;
                var hasSand = itemSpec.Item2;
                var hasMask = itemSpec.Item3;
                var minutes = itemSpec.Item4;
                var unitSf  = itemSpec.Item5;
                // j never exceeds 2 here, so qty is 1 to 3 even though the modulus is 4.
                int qty = 1 + (j % 4);
                // This is the undiscounted unit price at $8.50 per square foot, plus a surcharge of
                // 0 to 18 that varies with the quote; e.g. 12 sq ft at i = 3 gives 102.00 + 13.50 =
                // 115.50. The customer's tier discount is taken off the subtotal once, below.
                var unitPrice = Math.Round(unitSf * 8.50m + (i % 5) * 4.5m, 2);

                // SurfaceAreaSqFt and TotalPrice are line totals (the per-unit value times qty).
                // Complexity cycles Simple, Moderate, Complex, Simple by i % 4, and only the first
                // line of every fifth quote gets a finish note.
                items.Add(new QuoteItem
                {
                    Description = itemDesc,
                    Quantity = qty,
                    SurfaceAreaSqFt = unitSf * qty,
                    UnitPrice = unitPrice,
                    TotalPrice = unitPrice * qty,
                    RequiresSandblasting = hasSand,
                    RequiresMasking = hasMask,
                    EstimatedMinutes = minutes,
                    Complexity = i % 4 == 0 ? "Simple" : i % 4 == 1 ? "Moderate" : i % 4 == 2 ? "Complex" : "Simple",
                    Notes = j == 0 && i % 5 == 0 ? $"{finish} finish requested" : null,
                    CompanyId = company.Id,
                    CreatedAt = quoteDate
                });
            }

            var subtotal = items.Sum(it => it.TotalPrice);
            var discountPct = customer.PricingTier?.DiscountPercent ?? decimal.Zero;
            var discountAmt = Math.Round(subtotal * discountPct / 100m, 2);
            var afterDiscount = subtotal - discountAmt;
            var taxPct = customer.IsTaxExempt ? decimal.Zero : 7.5m;
            var taxAmt = Math.Round(afterDiscount * taxPct / 100m, 2);
            // Rush applies when i % 12 == 0, that is quotes 0, 12, 24, 36, 48, 60 and 72.
            // IsRushJob uses the same test.
            var rushFee = (i % 12 == 0) ? Math.Round(afterDiscount * 0.15m, 2) : decimal.Zero;
            // Worked example: a 231.00 subtotal with a 10% tier discount gives 23.10 off and
            // leaves 207.90. Tax at 7.5% is 15.59 (15.5925 rounded), with no rush fee, for a total
            // of 223.49. The rush fee, 15% of the discounted amount, is added after tax and is not
            // itself taxed. Tax-exempt customers get a 0% rate.
            var total = afterDiscount + taxAmt + rushFee;

            // ItemsSubtotal and SubTotal both hold the pre-discount sum. SentDate stays null only
            // for DRAFT, and ApprovedDate is set only for APPROVED. UpdatedAt equals the sent date
            // for non-drafts. The description uses the template text before its first em dash.
            var quote = new Quote
            {
                QuoteNumber = $"{prefix}{nextSeq:D4}",
                CustomerId = customer.Id,
                PreparedById = preparedByUser?.Id,
                QuoteStatusId = quoteStatuses[statusName],
                IsCommercial = customer.IsCommercial,
                IsRushJob = (i % 12 == 0),
                QuoteDate = quoteDate,
                ExpirationDate = expirationDate,
                SentDate = statusName == "DRAFT" ? null : quoteDate.AddDays(1),
                ApprovedDate = statusName == "APPROVED" ? quoteDate.AddDays(4) : null,
                ItemsSubtotal = subtotal,
                SubTotal = subtotal,
                DiscountPercent = discountPct,
                DiscountAmount = discountAmt,
                TaxPercent = taxPct,
                TaxAmount = taxAmt,
                RushFee = rushFee,
                Total = total,
                Description = "Powder coating services — " + jobTemplates[i % jobTemplates.Length].Split('—')[0].Trim(),
                Terms = customer.PaymentTerms ?? "Net 30",
                Notes = i % 7 == 0 ? "Customer requested color sample before full run." : 
                         i % 13 == 0 ? "Rush turnaround requested — 3 business days." : null,
                CustomerPO = i % 2 == 0 ? $"PO-{30000 + i}" : null,
                RequiresDeposit = i % 4 == 0,
                DepositPercent = i % 4 == 0 ? 50m : 0,
                QuoteItems = items,
                CompanyId = company.Id,
                CreatedAt = quoteDate,
                UpdatedAt = statusName == "DRAFT" ? quoteDate : quoteDate.AddDays(1)
            };

            quotes.Add(quote);
            // nextSeq advances once per quote, so the 75 numbers from one run are consecutive.
            nextSeq++;
        }

        // AddRangeAsync also tracks each quote's QuoteItems, so the line items are inserted in the
        // same SaveChangesAsync as their quotes.
        await _context.Set<Quote>().AddRangeAsync(quotes);
        await _context.SaveChangesAsync();
        return quotes.Count;
    }

    /// <summary>Inserts release note entries for all pre-existing versions.
    /// Safe to call multiple times — only inserts entries whose version doesn't already exist.</summary>
    public async Task<int> SeedReleaseNotesAsync()
    {
        // Stored versions are loaded into a HashSet for lookups. Its default string comparer makes
        // matching exact and case-sensitive.
        var existingVersions = (await _context.ReleaseNotes.Select(r => r.Version).ToListAsync()).ToHashSet();

        var notes = new List<ReleaseNote>
        {
            new()
            {
                // Version is the key the filter below matches on. Body is Markdown text built by
                // concatenating strings.
                Version = "2.1.0",
                Title = "AI Accounting Suite, Cash Flow Forecast & Anomaly Detection",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 4, 4, 0, 0, 0, DateTimeKind.Utc),
                CreatedAt = DateTime.UtcNow,
                Body = "## What's New\n\n### AI Accounting Features\nFour new AI-powered tools to save time and catch problems:\n\n" +
                       "- **Receipt Scanning** — Upload a photo or PDF receipt when creating a bill. AI extracts the vendor, date, invoice number, total, and line items, and attaches the file automatically.\n" +
                       "- **Smart Account Categorisation** — As you type each bill line item description, the system silently suggests the best expense account. No button to click — it fills in as you work.\n" +
                       "- **AR Follow-up Email Drafts** — On the AR Aging report, click *Draft Reminder* next to any overdue customer. AI writes a professional collections email with tone that scales from gentle (≤30 days) to serious (60+ days).\n" +
                       "- **Plain-English Financial Summary** — In Full Analytics, click *Generate AI Summary* for a short, readable paragraph explaining what your numbers mean this period.\n\n" +
                       "### Cash Flow Forecast *(New Report)*\n" +
                       "- Projects your 30, 60, and 90-day cash position\n" +
                       "- Factors in open AR invoices (with each customer's historical average days-to-pay), outstanding bills, and your active job pipeline\n" +
                       "- Displays an overall outlook — Strong, Moderate, Tight, or Concerning — with plain-English insights per period\n\n" +
                       "### Anomaly Detection *(New Report)*\n" +
                       "- Scans your last 90 days of bills for duplicate entries, unusual amounts, and expense accounts running above their historical average\n" +
                       "- Flags ranked by severity: Critical, Warning, Info\n" +
                       "- Each flag includes a plain-English description and a recommended action\n\n" +
                       "### Bills / Expenses Unified List\n" +
                       "- Bills and Expenses are now combined under **Bills / Expenses** in the navigation\n" +
                       "- Single *New* split-button to create either type\n" +
                       "- Type filter to view all entries, bills only, or expenses only\n\n" +
                       "### Other Improvements\n" +
                       "- Bills now save as **Open** by default — Record Payment is available immediately without a status change\n" +
                       "- New **I Already Paid This** toggle on the bill create form — records the bill and payment in one step\n" +
                       "- PDF receipts are now accepted everywhere image receipts were previously supported\n" +
                       "- Reports landing page reorganised into two clear sections: Charts & Dashboards, and Detailed Reports"
            },
        };

        // Only versions absent from the table are inserted, and returning here skips the save when
        // there is nothing to add.
        var toAdd = notes.Where(n => !existingVersions.Contains(n.Version)).ToList();
        if (toAdd.Count == 0) return 0;

        _context.ReleaseNotes.AddRange(toAdd);
        await _context.SaveChangesAsync();
        return toAdd.Count;
    }
}
