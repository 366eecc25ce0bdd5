/*
 * Seeds a company's inventory transaction history once. It returns 0 without writing if the
 * company already has an undeleted transaction or has no active inventory items. Otherwise it
 * builds the rows in memory: an opening balance for each active item, three rounds of purchases
 * for the first four items, one usage row per finished job, and one waste row and one adjustment
 * row. It then adds all the rows and saves them in a single call. Query filters are bypassed, so
 * only the explicit CompanyId, IsDeleted and IsActive conditions select rows.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Core.Interfaces;
using PowderCoating.Infrastructure.Data;
using System.Text.Json;

namespace PowderCoating.Infrastructure.Services;

public partial class SeedDataService : ISeedDataService
{
    private async Task<int> SeedInventoryTransactionsAsync(Company company)
    {
        // Any undeleted transaction for the company stops the whole seed, so running it again adds
        // no duplicate history.
        bool alreadyHasTransactions = await _context.Set<InventoryTransaction>()
            .IgnoreQueryFilters()
            .CountAsync(t => t.CompanyId == company.Id && !t.IsDeleted) > 0;
        if (alreadyHasTransactions) return 0;

        // Active inventory items for this company
        var items = await _context.Set<InventoryItem>()
            .IgnoreQueryFilters()
            .Where(i => i.CompanyId == company.Id && !i.IsDeleted && i.IsActive)
            .ToListAsync();

        // With no items there is nothing to open, and the usage fallback's modulo by items.Count
        // would divide by zero.
        if (items.Count == 0) return 0;

        // Ordering by Id keeps each job's index stable, since that index drives the usage dates
        // and quantities below; JobItems is loaded because usage matching reads the first job
        // item's color.
        var jobs = await _context.Set<Job>()
            .IgnoreQueryFilters()
            .Where(j => j.CompanyId == company.Id && !j.IsDeleted &&
                        (j.JobStatus.StatusCode == "COMPLETED" ||
                         j.JobStatus.StatusCode == "READY_FOR_PICKUP" ||
                         j.JobStatus.StatusCode == "DELIVERED"))
            .Include(j => j.JobStatus)
            .Include(j => j.JobItems)
            .OrderBy(j => j.Id)
            .ToListAsync();

        var now = DateTime.UtcNow;
        var transactions = new List<InventoryTransaction>();

        // 1. Opening balance for every item (adding stock on hand, 90 days ago)
        foreach (var item in items)
        {
            // An item with zero or negative stock opens at 25, so an item at 0 with UnitCost 4.10
            // gets TotalCost 102.50.
            var qty = item.QuantityOnHand > 0 ? item.QuantityOnHand : 25m;
            transactions.Add(new InventoryTransaction
            {
                InventoryItemId = item.Id,
                TransactionType = InventoryTransactionType.Initial,
                Quantity = qty,
                UnitCost = item.UnitCost,
                TotalCost = Math.Round(qty * item.UnitCost, 2),
                TransactionDate = now.AddDays(-90),
                Reference = "Opening balance",
                Notes = "Initial stock entry",
                BalanceAfter = qty,
                CompanyId = company.Id,
                CreatedAt = now.AddDays(-90)
            });
        }

        // 2. Several additions (restocks) — spread over recent weeks
        var restockItems = items.Take(Math.Min(8, items.Count)).ToList();
        // Each restock adds to the balance the item had after the one before.
        var restockBalances = restockItems.ToDictionary(i => i.Id, i => i.QuantityOnHand > 0 ? i.QuantityOnHand : 25m);
        // Only the first four items restock, in rounds at 85, 55 and 25 days ago; 25 × fraction
        // rounds to 30, 25 and 22, because the default banker's rounding takes 22.5 to the even
        // 22.
        foreach (var (daysAgo, fraction) in new[] { (85, 1.2m), (55, 1.0m), (25, 0.9m) })
        {
            foreach (var item in restockItems.Take(4))
            {
                // BalanceAfter chains through restockBalances, so an item holding 40 records 70,
                // 95 and 117 across the three rounds; the reference pads the item Id to three
                // digits, so item 7 becomes 007.
                var addQty = Math.Round(25m * fraction, 0);
                transactions.Add(new InventoryTransaction
                {
                    InventoryItemId = item.Id,
                    TransactionType = InventoryTransactionType.Purchase,
                    Quantity = addQty,
                    UnitCost = item.UnitCost,
                    TotalCost = Math.Round(addQty * item.UnitCost, 2),
                    TransactionDate = now.AddDays(-daysAgo),
                    Reference = $"PO-{now.AddDays(-daysAgo):yyMM}-{item.Id:D3}",
                    Notes = "Scheduled restock",
                    BalanceAfter = restockBalances[item.Id] += addQty,
                    CompanyId = company.Id,
                    CreatedAt = now.AddDays(-daysAgo)
                });
            }
        }

        // 3. Usage on completed jobs — each job consumes some powder
        var colorMap = new Dictionary<string, InventoryItem>(); // color word → first matching item
        foreach (var item in items)
        {
            // The key is the first word of ColorName (or Name when ColorName is null), lowercased;
            // TryAdd keeps the first item for each word.
            var colorWord = (item.ColorName ?? item.Name).ToLowerInvariant().Split(' ')[0];
            colorMap.TryAdd(colorWord, item);
        }

        int itemIdx = 0;
        foreach (var (job, i) in jobs.Select((j, i) => (j, i)))
        {
            // Days ago cycle from 10 to 64: job index 0 gives 10, index 54 gives 64, and index 55
            // wraps back to 10.
            var daysAgo = 10 + (i % 55);
            var usedAt = now.AddDays(-daysAgo);

            var jobItem = job.JobItems?.FirstOrDefault();
            var matchItem = jobItem?.ColorName != null
                ? colorMap.GetValueOrDefault(jobItem.ColorName.ToLowerInvariant().Split(' ')[0])
                : null;
            // With no job item, no color or no matching word, usage falls back round-robin through
            // items; itemIdx advances only on these fallbacks.
            var consumedItem = matchItem ?? items[itemIdx++ % items.Count];

            // The index mod 5 yields 3.0, 5.5, 8.0, 10.5 or 13.0.
            var qty = Math.Round(3m + (i % 5) * 2.5m, 1); // 3.0 – 13.0 lbs
            if (qty < 0.5m) qty = 0.5m;

            // BalanceAfter is the item's current QuantityOnHand minus this one usage, floored at
            // 0, and is not chained with other rows.
            transactions.Add(new InventoryTransaction
            {
                InventoryItemId = consumedItem.Id,
                TransactionType = InventoryTransactionType.JobUsage,
                Quantity = -qty,
                UnitCost = consumedItem.UnitCost,
                TotalCost = Math.Round(qty * consumedItem.UnitCost, 2),
                TransactionDate = usedAt,
                Reference = job.JobNumber,
                Notes = $"Powder used — {job.JobNumber}",
                BalanceAfter = Math.Max(0, consumedItem.QuantityOnHand - qty),
                CompanyId = company.Id,
                CreatedAt = usedAt
            });
        }

        // 4. One waste + one adjustment for realism
        if (items.Count >= 2)
        {
            // Both rows require at least two items: 1.5 is wasted from the first item 45 days ago,
            // and 2.0 is added to the second item 30 days ago.
            transactions.Add(new InventoryTransaction
            {
                InventoryItemId = items[0].Id,
                TransactionType = InventoryTransactionType.Waste,
                Quantity = -1.5m,
                UnitCost = items[0].UnitCost,
                TotalCost = Math.Round(1.5m * items[0].UnitCost, 2),
                TransactionDate = now.AddDays(-45),
                Reference = "Waste",
                Notes = "Contaminated powder — disposed",
                BalanceAfter = Math.Max(0, items[0].QuantityOnHand - 1.5m),
                CompanyId = company.Id,
                CreatedAt = now.AddDays(-45)
            });

            transactions.Add(new InventoryTransaction
            {
                InventoryItemId = items[1].Id,
                TransactionType = InventoryTransactionType.Adjustment,
                Quantity = 2.0m,
                UnitCost = items[1].UnitCost,
                TotalCost = Math.Round(2.0m * items[1].UnitCost, 2),
                TransactionDate = now.AddDays(-30),
                Reference = "Adjustment",
                Notes = "Physical count correction",
                BalanceAfter = items[1].QuantityOnHand + 2.0m,
                CompanyId = company.Id,
                CreatedAt = now.AddDays(-30)
            });
        }

        // All rows are saved together in one SaveChangesAsync call; the returned count is the size
        // of the in-memory list.
        await _context.Set<InventoryTransaction>().AddRangeAsync(transactions);
        await _context.SaveChangesAsync();
        return transactions.Count;
    }
}
