/*
 * Deletes the rows that match the seeded markers for one company. Each option flag enables one
 * block, and the blocks run in a fixed order: customers with their invoices, jobs and quotes, then
 * inventory items, equipment, catalog data, pricing tiers and operating costs. Each block finds
 * the seeded parent rows by company and marker, loads their dependent rows by the parent IDs,
 * marks children and parents for removal on the shared context, and commits with its own save.
 * Every query bypasses global query filters, so the parent queries match the company ID
 * themselves. Counts and per-block messages are gathered into one result for the caller.
 */
using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Service for seeding initial data into the database
/// </summary>
public partial class SeedDataService : ISeedDataService
{
    /// <summary>
    /// Removes the seeded records for the given company. Customers,
    /// equipment, catalog categories, inventory items and pricing tiers are
    /// matched by their company and by the seeded customer emails, serial
    /// numbers, category names, SKU suffixes or tier names. Dependent rows
    /// are matched through those seeded parents. Operating costs are removed
    /// for the whole company.
    /// </summary>
    public async Task<SeedDataResult> RemoveSeedDataAsync(int companyId, RemoveSeedDataOptions options)
    {
        // Success starts true and is cleared only when the company is missing or an exception is
        // caught, so a run that finds nothing to remove still reports success.
        var result = new SeedDataResult { Success = true };
        var details = new List<string>();
        // Running sum of removed rows across all enabled blocks; it ends up in ItemsSeeded and
        // selects the final message.
        int totalRemoved = 0;

        try
        {
            // Query filters are ignored here as everywhere else, so a soft-deleted company would
            // be found; the explicit IsDeleted test rejects it. A missing or deleted company
            // returns before any row is touched.
            var company = await _context.Companies
                .IgnoreQueryFilters()
                .FirstOrDefaultAsync(c => c.Id == companyId && !c.IsDeleted);

            if (company == null)
            {
                result.Success = false;
                result.Message = "Company not found";
                return result;
            }

            // The flags are independent, so any combination may be set; with none set the method
            // only looks up the company and reports that nothing matched.
            if (options.Customers)
            {
                // Identify seeded customers by their unique seeded emails so a
                // customer without a job/quote still counts as seeded.
                var seededCustomerIds = await _context.Customers
                    .IgnoreQueryFilters()
                    .Where(c => c.CompanyId == companyId && SeededCustomerEmails.Contains(c.Email!))
                    .Select(c => c.Id)
                    .ToListAsync();

                // When no seeded customer exists, invoices, jobs, quotes and notes are not
                // searched at all, so rows of non-seeded customers are never reached through this
                // block.
                if (seededCustomerIds.Any())
                {
                    // Invoices of those customers, with their items and payments, go first: their
                    // keys to customers, jobs and job items are Restrict.
                    var seededInvoiceIds = await _context.Invoices
                        .IgnoreQueryFilters()
                        .Where(i => i.CompanyId == companyId && seededCustomerIds.Contains(i.CustomerId))
                        .Select(i => i.Id)
                        .ToListAsync();

                    // The item and payment queries filter only by invoice ID; company scoping
                    // comes from the invoice IDs, which were already limited to this company.
                    if (seededInvoiceIds.Any())
                    {
                        var invoiceItems = await _context.InvoiceItems.IgnoreQueryFilters()
                            .Where(ii => seededInvoiceIds.Contains(ii.InvoiceId)).ToListAsync();
                        if (invoiceItems.Any()) _context.InvoiceItems.RemoveRange(invoiceItems);

                        var payments = await _context.Payments.IgnoreQueryFilters()
                            .Where(p => seededInvoiceIds.Contains(p.InvoiceId)).ToListAsync();
                        if (payments.Any()) _context.Payments.RemoveRange(payments);

                        // The ID query above projected only keys, so the invoices are loaded here
                        // as tracked entities; RemoveRange needs tracked entities to mark them
                        // Deleted.
                        var seededInvoices = await _context.Invoices.IgnoreQueryFilters()
                            .Where(i => seededInvoiceIds.Contains(i.Id)).ToListAsync();
                        // RemoveRange only marks rows as Deleted on the context; nothing reaches
                        // the database until the SaveChangesAsync at the end of the customer
                        // block.
                        _context.Invoices.RemoveRange(seededInvoices);
                        totalRemoved += seededInvoices.Count;
                        details.Add($"✓ Removed {seededInvoices.Count} seeded invoice(s)");
                    }

                    // Jobs owned by those customers, plus all their children.
                    var seededJobIds = await _context.Jobs
                        .IgnoreQueryFilters()
                        .Where(j => j.CompanyId == companyId && seededCustomerIds.Contains(j.CustomerId))
                        .Select(j => j.Id)
                        .ToListAsync();

                    // Jobs are matched by customer rather than by a seeded marker of their own, so
                    // any job a seeded customer owns is removed, whether or not it was seeded.
                    if (seededJobIds.Any())
                    {
                        var photos = await _context.JobPhotos.IgnoreQueryFilters()
                            .Where(p => seededJobIds.Contains(p.JobId)).ToListAsync();
                        if (photos.Any()) _context.JobPhotos.RemoveRange(photos);

                        var jobNotes = await _context.JobNotes.IgnoreQueryFilters()
                            .Where(n => seededJobIds.Contains(n.JobId)).ToListAsync();
                        if (jobNotes.Any()) _context.JobNotes.RemoveRange(jobNotes);

                        var jobItems = await _context.JobItems.IgnoreQueryFilters()
                            .Where(i => seededJobIds.Contains(i.JobId)).ToListAsync();
                        if (jobItems.Any()) _context.JobItems.RemoveRange(jobItems);

                        var jobHistory = await _context.JobStatusHistory.IgnoreQueryFilters()
                            .Where(h => seededJobIds.Contains(h.JobId)).ToListAsync();
                        if (jobHistory.Any()) _context.JobStatusHistory.RemoveRange(jobHistory);

                        var jobPrepServices = await _context.JobPrepServices.IgnoreQueryFilters()
                            .Where(p => seededJobIds.Contains(p.JobId)).ToListAsync();
                        if (jobPrepServices.Any()) _context.JobPrepServices.RemoveRange(jobPrepServices);

                        // The five child sets above are all marked before the jobs, so the single
                        // save deletes each job together with its photos, notes, items, history
                        // and prep services.
                        var seededJobs = await _context.Jobs.IgnoreQueryFilters()
                            .Where(j => seededJobIds.Contains(j.Id)).ToListAsync();
                        _context.Jobs.RemoveRange(seededJobs);
                        // Only invoices, jobs, quotes, customers and the other top-level records add to the
                        // total; child rows such as photos, notes, quote items, transactions and
                        // maintenance records are removed but never counted.
                        totalRemoved += seededJobs.Count;
                        details.Add($"✓ Removed {seededJobs.Count} seeded job(s)");
                    }

                    // Quotes owned by those customers, together with their
                    // items and prep services.
                    var seededQuoteIds = await _context.Quotes
                        .IgnoreQueryFilters()
                        .Where(q => q.CompanyId == companyId && q.CustomerId.HasValue
                                    && seededCustomerIds.Contains(q.CustomerId.Value))
                        .Select(q => q.Id)
                        .ToListAsync();

                    // Quotes with a null CustomerId can never match, so quotes without a customer
                    // stay in place.
                    if (seededQuoteIds.Any())
                    {
                        var quoteItems = await _context.QuoteItems.IgnoreQueryFilters()
                            .Where(qi => seededQuoteIds.Contains(qi.QuoteId)).ToListAsync();
                        if (quoteItems.Any()) _context.QuoteItems.RemoveRange(quoteItems);

                        var quotePrep = await _context.QuotePrepServices.IgnoreQueryFilters()
                            .Where(p => seededQuoteIds.Contains(p.QuoteId)).ToListAsync();
                        if (quotePrep.Any()) _context.QuotePrepServices.RemoveRange(quotePrep);

                        var seededQuotes = await _context.Quotes.IgnoreQueryFilters()
                            .Where(q => seededQuoteIds.Contains(q.Id)).ToListAsync();
                        _context.Quotes.RemoveRange(seededQuotes);
                        totalRemoved += seededQuotes.Count;
                        details.Add($"✓ Removed {seededQuotes.Count} seeded quote(s)");
                    }

                    // Customer notes are removed but not counted. For example, 2 customers with 1
                    // invoice and 3 jobs holding 4 photos each add 1 + 3 + 2 = 6 to the total.
                    var customerNotes = await _context.CustomerNotes.IgnoreQueryFilters()
                        .Where(n => seededCustomerIds.Contains(n.CustomerId)).ToListAsync();
                    if (customerNotes.Any()) _context.CustomerNotes.RemoveRange(customerNotes);

                    var seededCustomers = await _context.Customers.IgnoreQueryFilters()
                        .Where(c => seededCustomerIds.Contains(c.Id)).ToListAsync();
                    // The customers are marked last, after everything that refers to them within
                    // this block.
                    _context.Customers.RemoveRange(seededCustomers);
                    totalRemoved += seededCustomers.Count;
                    details.Add($"✓ Removed {seededCustomers.Count} seeded customer(s)");

                    // One save commits the whole customer tree. If it throws, the catch below
                    // reports failure and none of the later blocks runs.
                    await _context.SaveChangesAsync();
                }
                else
                {
                    details.Add("• No seeded customers found");
                }
            }

            if (options.InventoryItems)
            {
                // Match by the per-company seeded SKUs built from the company
                // code and the seeded suffixes.
                var seededSkus = SeededInventorySkuSuffixes
                    .Select(s => $"{company.CompanyCode}{s}")
                    .ToArray();

                // The SKU list is built per company. If CompanyCode were "ABC" and a suffix were
                // "-X", the expected SKU would be "ABC-X", so items carrying another company's
                // code do not match.
                var inventoryItems = await _context.InventoryItems
                    .IgnoreQueryFilters()
                    .Where(i => i.CompanyId == companyId && seededSkus.Contains(i.SKU))
                    .ToListAsync();

                // Transactions are keyed by inventory item, so they are loaded by the matched item
                // IDs and marked before the items.
                if (inventoryItems.Any())
                {
                    var inventoryIds = inventoryItems.Select(i => i.Id).ToList();

                    var txns = await _context.InventoryTransactions
                        .IgnoreQueryFilters()
                        .Where(t => inventoryIds.Contains(t.InventoryItemId))
                        .ToListAsync();
                    if (txns.Any()) _context.InventoryTransactions.RemoveRange(txns);

                    _context.InventoryItems.RemoveRange(inventoryItems);
                    totalRemoved += inventoryItems.Count;
                    details.Add($"✓ Removed {inventoryItems.Count} seeded inventory item(s)");

                    // From here on, each block saves on its own. An exception in a later block
                    // leaves this block's deletions committed.
                    await _context.SaveChangesAsync();
                }
                else
                {
                    details.Add("• No seeded inventory items found");
                }
            }

            // Equipment with a null serial cannot match the seeded serial list.
            if (options.Equipment)
            {
                // Match by the seeded serials within this company.
                var seededEquipment = await _context.Equipment
                    .IgnoreQueryFilters()
                    .Where(e => e.CompanyId == companyId && SeededEquipmentSerials.Contains(e.SerialNumber!))
                    .ToListAsync();

                if (seededEquipment.Any())
                {
                    var equipmentIds = seededEquipment.Select(e => e.Id).ToList();

                    var maintenance = await _context.MaintenanceRecords
                        .IgnoreQueryFilters()
                        .Where(m => equipmentIds.Contains(m.EquipmentId))
                        .ToListAsync();
                    if (maintenance.Any()) _context.MaintenanceRecords.RemoveRange(maintenance);

                    _context.Equipment.RemoveRange(seededEquipment);
                    totalRemoved += seededEquipment.Count;
                    details.Add($"✓ Removed {seededEquipment.Count} seeded equipment record(s)");

                    await _context.SaveChangesAsync();
                }
                else
                {
                    details.Add("• No seeded equipment found");
                }
            }

            if (options.Catalog)
            {
                var seededCategories = await _context.CatalogCategories
                    .IgnoreQueryFilters()
                    .Where(c => c.CompanyId == companyId && SeededCatalogCategoryNames.Contains(c.Name))
                    .ToListAsync();

                if (seededCategories.Any())
                {
                    // The IDs are cast to int? because CatalogItem.CategoryId is compared as a
                    // nullable value; items with no category never match.
                    var categoryIds = seededCategories.Select(c => (int?)c.Id).ToList();

                    var catalogItems = await _context.CatalogItems
                        .IgnoreQueryFilters()
                        .Where(i => i.CompanyId == companyId && categoryIds.Contains(i.CategoryId))
                        .ToListAsync();
                    if (catalogItems.Any())
                    {
                        // Unlike the child rows of jobs and quotes, catalog items add to the
                        // total, because they are reported on their own line in the details.
                        _context.CatalogItems.RemoveRange(catalogItems);
                        totalRemoved += catalogItems.Count;
                        details.Add($"✓ Removed {catalogItems.Count} seeded catalog item(s)");
                    }

                    // Categories are marked after their items, so both go in the same save.
                    _context.CatalogCategories.RemoveRange(seededCategories);
                    totalRemoved += seededCategories.Count;
                    details.Add($"✓ Removed {seededCategories.Count} seeded catalog categor(y/ies)");

                    await _context.SaveChangesAsync();
                }
                else
                {
                    details.Add("• No seeded catalog data found");
                }
            }

            if (options.PricingTiers)
            {
                // Only tiers whose name is in the seeded list are removed; other tiers of the
                // company stay.
                var seededTiers = await _context.PricingTiers
                    .IgnoreQueryFilters()
                    .Where(t => t.CompanyId == companyId && SeededPricingTierNames.Contains(t.TierName))
                    .ToListAsync();

                if (seededTiers.Any())
                {
                    _context.PricingTiers.RemoveRange(seededTiers);
                    totalRemoved += seededTiers.Count;
                    details.Add($"✓ Removed {seededTiers.Count} seeded pricing tier(s)");
                    await _context.SaveChangesAsync();
                }
                else
                {
                    details.Add("• No seeded pricing tiers found");
                }
            }

            // No seeded marker is applied here, so every operating-cost row of the company is
            // removed, including rows entered by hand.
            if (options.OperatingCosts)
            {
                var operatingCosts = await _context.CompanyOperatingCosts
                    .IgnoreQueryFilters()
                    .Where(c => c.CompanyId == companyId)
                    .ToListAsync();

                // All matching rows are removed and counted, even though the detail line speaks of
                // a single record.
                if (operatingCosts.Any())
                {
                    _context.CompanyOperatingCosts.RemoveRange(operatingCosts);
                    totalRemoved += operatingCosts.Count;
                    details.Add("✓ Removed operating costs record");
                    await _context.SaveChangesAsync();
                }
                else
                {
                    details.Add("• No operating costs record found");
                }
            }

            // ItemsSeeded is reused to carry the number of removed rows.
            result.ItemsSeeded = totalRemoved;
            result.Details = details;
            // The message is chosen by the total alone. For example, 0 gives the "No matching"
            // text, while 6 gives "Removed 6 seeded record(s) from" followed by the company name.
            result.Message = totalRemoved > 0
                ? $"Removed {totalRemoved} seeded record(s) from {company.CompanyName}"
                : $"No matching seeded records found for {company.CompanyName}";
        }
        catch (Exception ex)
        {
            // Details and the running total are not copied into the result here, so a failed run
            // reports only the exception message, even though blocks saved before the failure stay
            // deleted.
            result.Success = false;
            result.Message = $"Error removing seed data: {ex.Message}";
        }

        return result;
    }
}
