/*
 * Seeds one company's starter master data: inventory items, operating costs, pricing tiers,
 * customers, shop equipment, vendors and oven cost rows, all tagged with that company's Id. Each
 * method first looks for the company's existing rows with global query filters switched off, then
 * returns a zero or false result instead of adding anything when it finds some, so a second run
 * adds nothing new. All methods share the one `_context`. Inventory items and customers are saved
 * one row at a time and turn each failure into a warning string; the other sets are saved in a
 * single batch and let exceptions escape. Customers pick up pricing tiers only if the tiers were
 * seeded first, and oven seeding reads back the operating-cost row.
 */
using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

public partial class SeedDataService : ISeedDataService
{
    /// <summary>
    /// Returns how many items were inserted plus one warning per item that was skipped. Unlike the
    /// other seeders, it checks each item by SKU, so a rerun can fill in missing items rather than
    /// skipping the whole set.
    /// </summary>
    private async Task<(int seededCount, List<string> warnings)> SeedInventoryItemsAsync(Company company)
    {
        // Warnings hold both "already exists" skips and save failures, each prefixed with the same
        // marker so callers can show them as one list.
        var warnings = new List<string>();
        int seededCount = 0;

        // Get a unique SKU prefix from company code (not TenantId which everyone shares)
        // This ensures each company gets unique SKUs and can start their own SKU sequences
        if (string.IsNullOrWhiteSpace(company.CompanyCode))
        {
            // Thrown before any query runs, so a company without a code gets nothing seeded and
            // the exception reaches the caller, not the warnings list.
            throw new InvalidOperationException($"Company {company.CompanyName} (ID: {company.Id}) has no CompanyCode. Cannot seed inventory with unique SKUs.");
        }

        // Every SKU below is this code, a dash and a fixed suffix; for a company code "ABC" the
        // first item becomes "ABC-PWD-BLK-001".
        var skuPrefix = company.CompanyCode;
        // Get lookup IDs for inventory categories
        var categoryLookups = await _context.InventoryCategoryLookups
            .IgnoreQueryFilters()
            .Where(c => c.CompanyId == company.Id && !c.IsDeleted)
            .ToListAsync();

        // A category code with no matching lookup row leaves the variable null, so the items in
        // that category get a null InventoryCategoryId and are still seeded.
        var powderCategory = categoryLookups.FirstOrDefault(c => c.CategoryCode == "POWDER");
        var cleanerCategory = categoryLookups.FirstOrDefault(c => c.CategoryCode == "CLEANER");
        var maskingCategory = categoryLookups.FirstOrDefault(c => c.CategoryCode == "MASKING");

        var inventoryItems = new List<InventoryItem>
        {
            // Powder Coatings
            new InventoryItem
            {
                // The SKU is the only key used to decide whether the item already exists, so
                // changing a suffix here makes a rerun insert a second copy under the new SKU.
                SKU = $"{skuPrefix}-PWD-BLK-001",
                Name = "Matte Black Powder",
                Description = "High-quality matte black powder coating",
                Category = "Powder",
                InventoryCategoryId = powderCategory?.Id,
                ColorName = "Matte Black",
                ColorCode = "RAL 9005",
                Finish = "Matte",
                Manufacturer = "Tiger Drylac",
                ManufacturerPartNumber = "TG-MB-001",
                QuantityOnHand = 500,
                UnitOfMeasure = "lbs",
                ReorderPoint = 100,
                ReorderQuantity = 250,
                MinimumStock = 50,
                MaximumStock = 1000,
                UnitCost = 4.50m,
                AverageCost = 4.50m,
                LastPurchasePrice = 4.50m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-30),
                CoverageSqFtPerLb = 30,
                TransferEfficiency = 65,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new InventoryItem
            {
                SKU = $"{skuPrefix}-PWD-WHT-001",
                Name = "Gloss White Powder",
                Description = "High-gloss white powder coating",
                Category = "Powder",
                InventoryCategoryId = powderCategory?.Id,
                ColorName = "Gloss White",
                ColorCode = "RAL 9010",
                Finish = "Gloss",
                Manufacturer = "Tiger Drylac",
                ManufacturerPartNumber = "TG-GW-001",
                QuantityOnHand = 400,
                UnitOfMeasure = "lbs",
                ReorderPoint = 100,
                ReorderQuantity = 250,
                MinimumStock = 50,
                MaximumStock = 1000,
                UnitCost = 4.25m,
                AverageCost = 4.25m,
                LastPurchasePrice = 4.25m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-25),
                CoverageSqFtPerLb = 30,
                TransferEfficiency = 65,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new InventoryItem
            {
                SKU = $"{skuPrefix}-PWD-RED-001",
                Name = "Gloss Red Powder",
                Description = "Vibrant gloss red powder coating",
                Category = "Powder",
                InventoryCategoryId = powderCategory?.Id,
                ColorName = "Traffic Red",
                ColorCode = "RAL 3020",
                Finish = "Gloss",
                Manufacturer = "Tiger Drylac",
                ManufacturerPartNumber = "TG-GR-001",
                QuantityOnHand = 150,
                UnitOfMeasure = "lbs",
                ReorderPoint = 50,
                ReorderQuantity = 100,
                MinimumStock = 25,
                MaximumStock = 500,
                UnitCost = 5.75m,
                AverageCost = 5.75m,
                LastPurchasePrice = 5.75m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-20),
                CoverageSqFtPerLb = 30,
                TransferEfficiency = 65,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new InventoryItem
            {
                SKU = $"{skuPrefix}-PWD-BLU-001",
                Name = "Metallic Blue Powder",
                Description = "Metallic blue powder coating with shimmer",
                Category = "Powder",
                InventoryCategoryId = powderCategory?.Id,
                ColorName = "Metallic Blue",
                ColorCode = "RAL 5002",
                Finish = "Metallic",
                Manufacturer = "Axalta",
                ManufacturerPartNumber = "AX-MB-001",
                QuantityOnHand = 200,
                UnitOfMeasure = "lbs",
                ReorderPoint = 75,
                ReorderQuantity = 150,
                MinimumStock = 25,
                MaximumStock = 500,
                UnitCost = 6.25m,
                AverageCost = 6.25m,
                LastPurchasePrice = 6.25m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-15),
                CoverageSqFtPerLb = 30,
                TransferEfficiency = 65,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            // Additional Powder Colors
            new InventoryItem
            {
                SKU = $"{skuPrefix}-PWD-GRY-001",
                Name = "Textured Gray Powder",
                Description = "Textured gray powder coating for industrial use",
                Category = "Powder",
                InventoryCategoryId = powderCategory?.Id,
                ColorName = "Textured Gray",
                ColorCode = "RAL 7037",
                Finish = "Textured",
                Manufacturer = "Axalta",
                ManufacturerPartNumber = "AX-TG-001",
                QuantityOnHand = 300,
                UnitOfMeasure = "lbs",
                ReorderPoint = 75,
                ReorderQuantity = 150,
                MinimumStock = 50,
                MaximumStock = 600,
                UnitCost = 5.00m,
                AverageCost = 5.00m,
                LastPurchasePrice = 5.00m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-10),
                CoverageSqFtPerLb = 30,
                TransferEfficiency = 65,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new InventoryItem
            {
                SKU = $"{skuPrefix}-PWD-YEL-001",
                Name = "Safety Yellow Powder",
                Description = "High-visibility safety yellow powder coating",
                Category = "Powder",
                InventoryCategoryId = powderCategory?.Id,
                ColorName = "Safety Yellow",
                ColorCode = "RAL 1003",
                Finish = "Gloss",
                Manufacturer = "Tiger Drylac",
                ManufacturerPartNumber = "TG-SY-001",
                QuantityOnHand = 125,
                UnitOfMeasure = "lbs",
                ReorderPoint = 50,
                ReorderQuantity = 100,
                MinimumStock = 25,
                MaximumStock = 400,
                UnitCost = 5.50m,
                AverageCost = 5.50m,
                LastPurchasePrice = 5.50m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-5),
                CoverageSqFtPerLb = 30,
                TransferEfficiency = 65,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new InventoryItem
            {
                SKU = $"{skuPrefix}-PWD-ORG-001",
                Name = "Orange Powder",
                Description = "Bright orange powder coating",
                Category = "Powder",
                InventoryCategoryId = powderCategory?.Id,
                ColorName = "Pure Orange",
                ColorCode = "RAL 2004",
                Finish = "Gloss",
                Manufacturer = "Axalta",
                ManufacturerPartNumber = "AX-PO-001",
                QuantityOnHand = 100,
                UnitOfMeasure = "lbs",
                ReorderPoint = 40,
                ReorderQuantity = 80,
                MinimumStock = 20,
                MaximumStock = 300,
                UnitCost = 5.85m,
                AverageCost = 5.85m,
                LastPurchasePrice = 5.85m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-12),
                CoverageSqFtPerLb = 30,
                TransferEfficiency = 65,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new InventoryItem
            {
                SKU = $"{skuPrefix}-PWD-GRN-001",
                Name = "Forest Green Powder",
                Description = "Deep forest green powder coating",
                Category = "Powder",
                InventoryCategoryId = powderCategory?.Id,
                ColorName = "Forest Green",
                ColorCode = "RAL 6009",
                Finish = "Matte",
                Manufacturer = "Tiger Drylac",
                ManufacturerPartNumber = "TG-FG-001",
                QuantityOnHand = 175,
                UnitOfMeasure = "lbs",
                ReorderPoint = 60,
                ReorderQuantity = 120,
                MinimumStock = 30,
                MaximumStock = 400,
                UnitCost = 5.25m,
                AverageCost = 5.25m,
                LastPurchasePrice = 5.25m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-8),
                CoverageSqFtPerLb = 30,
                TransferEfficiency = 65,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            // Cleaners
            new InventoryItem
            {
                SKU = $"{skuPrefix}-CLN-001",
                Name = "Pre-Treatment Cleaner",
                Description = "Industrial degreaser and cleaner",
                Category = "Cleaner",
                InventoryCategoryId = cleanerCategory?.Id,
                QuantityOnHand = 50,
                UnitOfMeasure = "gallons",
                ReorderPoint = 10,
                ReorderQuantity = 25,
                MinimumStock = 5,
                MaximumStock = 100,
                UnitCost = 12.50m,
                AverageCost = 12.50m,
                LastPurchasePrice = 12.50m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-20),
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            // Masking Supplies
            new InventoryItem
            {
                SKU = $"{skuPrefix}-MSK-001",
                Name = "High-Temp Masking Tape",
                Description = "Heat-resistant masking tape for powder coating",
                Category = "Masking",
                InventoryCategoryId = maskingCategory?.Id,
                QuantityOnHand = 200,
                UnitOfMeasure = "rolls",
                ReorderPoint = 50,
                ReorderQuantity = 100,
                MinimumStock = 25,
                MaximumStock = 500,
                UnitCost = 8.75m,
                AverageCost = 8.75m,
                LastPurchasePrice = 8.75m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-15),
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            }
        };

        // The list is walked in declaration order: eight powders, then one cleaner, then one
        // masking item.
        foreach (var item in inventoryItems)
        {
            // Each item gets its own add-and-save inside the try, so one failing row costs only
            // itself and the count stays accurate.
            try
            {
                // Check if item already exists by SKU for this company
                var existing = await _context.InventoryItems
                    .IgnoreQueryFilters()
                    .FirstOrDefaultAsync(i => i.SKU == item.SKU && i.CompanyId == company.Id);

                // Because query filters are ignored, a soft-deleted item with the same SKU still
                // counts as existing and blocks reseeding of that SKU.
                if (existing != null)
                {
                    // A skip is recorded as a warning, but seededCount is not increased.
                    warnings.Add($"⊘ Skipped: {item.Name} (SKU: {item.SKU}) - Already exists");
                    continue;
                }

                // SaveChangesAsync right after AddAsync means the row is written before the next
                // item's existence check runs.
                await _context.InventoryItems.AddAsync(item);
                await _context.SaveChangesAsync();
                seededCount++;
            }
            catch (Exception ex)
            {
                // The exception is turned into readable text by the shared helper, given the
                // "inventory item" label, and then swallowed so the loop goes on to the next item.
                var friendlyMsg = GetFriendlyErrorMessage(ex, "inventory item");
                warnings.Add($"⊘ Skipped: {item.Name} (SKU: {item.SKU}) - {friendlyMsg}");

                // Detach the failed entity to prevent it from blocking subsequent saves
                if (_context.Entry(item).State != EntityState.Detached)
                    _context.Entry(item).State = EntityState.Detached;
            }
        }

        // seededCount plus the number of warnings equals the number of items in the list, since
        // each item ends in exactly one of the two outcomes.
        return (seededCount, warnings);
    }

    /// <summary>
    /// Returns true only when a new operating-cost row was written, and false when the company
    /// already has one.
    /// </summary>
    private async Task<bool> SeedOperatingCostsAsync(Company company)
    {
        // Only non-deleted rows block seeding; a soft-deleted cost row is ignored and a fresh one
        // is added beside it.
        var existingCosts = await _context.CompanyOperatingCosts
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(c => c.CompanyId == company.Id && !c.IsDeleted);

        // An existing row is left untouched, including its rates, so this never overwrites values
        // a company has edited.
        if (existingCosts != null)
        {
            return false;
        }

        // RushChargeType is "Percentage", so RushChargePercentage (25) is the rush value that
        // applies and the fixed amount is left at zero.
        var operatingCosts = new CompanyOperatingCosts
        {
            CompanyId = company.Id,
            StandardLaborRate = 25.00m,
            OvenOperatingCostPerHour = 15.00m,
            SandblasterCostPerHour = 12.00m,
            CoatingBoothCostPerHour = 10.00m,
            PowderCoatingCostPerSqFt = 0.85m,
            GeneralMarkupPercentage = 30.00m,
            TaxPercent = 7.50m,  // Default 7.5% sales tax
            RushChargeType = "Percentage",
            RushChargePercentage = 25.00m,
            RushChargeFixedAmount = 0,
            CreatedAt = DateTime.UtcNow
        };

        // Written on its own save, so the oven seeder's later lookup for this company can find the
        // row.
        await _context.CompanyOperatingCosts.AddAsync(operatingCosts);
        await _context.SaveChangesAsync();

        return true;
    }

    /// <summary>
    /// Returns the number of tiers inserted, which is 4 on a first run and 0 when any non-deleted
    /// tier already exists.
    /// </summary>
    private async Task<int> SeedPricingTiersAsync(Company company)
    {
        // Counting is enough here because the check is all or nothing: one existing tier of any
        // name stops the whole set.
        var existingTierCount = await _context.Set<PricingTier>()
            .IgnoreQueryFilters()
            .CountAsync(pt => pt.CompanyId == company.Id && !pt.IsDeleted);

        if (existingTierCount > 0)
        {
            // Zero means nothing was added, not that an error occurred.
            return 0;
        }

        // The four discounts rise from 0 to 15 percent; the customer seeder sorts tiers by
        // DiscountPercent, so this order is also the order in which customers are given tiers.
        var pricingTiers = new List<PricingTier>
        {
            new PricingTier
            {
                // "Standard" carries a 0 discount and so is first when tiers are sorted by
                // discount.
                TierName = "Standard",
                Description = "Standard pricing for regular customers",
                DiscountPercent = 0,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new PricingTier
            {
                TierName = "Silver",
                Description = "5% discount for valued customers",
                DiscountPercent = 5.00m,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new PricingTier
            {
                TierName = "Gold",
                Description = "10% discount for high-volume customers",
                DiscountPercent = 10.00m,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new PricingTier
            {
                TierName = "Platinum",
                Description = "15% discount for premium customers",
                DiscountPercent = 15.00m,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            }
        };

        // All four tiers go in with a single save, so either all are stored or the exception
        // escapes and none are counted.
        await _context.Set<PricingTier>().AddRangeAsync(pricingTiers);
        await _context.SaveChangesAsync();

        // Returns the list size rather than a database count, which matches only because a failed
        // save throws before this line.
        return pricingTiers.Count;
    }

    /// <summary>
    /// Seeds one customer per entry of <see cref="SeededCustomerEmails"/>: the first 15 are
    /// commercial accounts, the rest residential. Returns how many were inserted plus one warning
    /// per customer that failed to save; returns (0, empty) when the company already has any
    /// non-deleted customer.
    /// </summary>
    private async Task<(int seededCount, List<string> warnings)> SeedCustomersAsync(Company company)
    {
        // Collects one warning per customer whose save failed; an early return hands it back
        // empty.
        var warnings = new List<string>();
        int seededCount = 0;

        // As with the other seeders, query filters are off and soft-deleted customers are excluded
        // by the explicit IsDeleted test.
        var existingCustomerCount = await _context.Customers
            .IgnoreQueryFilters()
            .CountAsync(c => c.CompanyId == company.Id && !c.IsDeleted);

        if (existingCustomerCount > 0)
        {
            // Any existing customer stops the whole set, so a rerun never tops up a partly seeded
            // list.
            return (0, warnings);
        }

        // Tiers are loaded once and sorted by discount so that the modulo below hands them out
        // from the lowest discount upward.
        var tiers = await _context.Set<PricingTier>()
            .IgnoreQueryFilters()
            .Where(t => t.CompanyId == company.Id && !t.IsDeleted)
            .OrderBy(t => t.DiscountPercent)
            .ToListAsync();

        // (business name, contact first name, contact last name), in the order of
        // SeededCustomerEmails. Residential customers carry no business name.
        (string? Business, string First, string Last)[] names =
        [
            ("Acme Manufacturing", "John", "Smith"), ("Precision Auto Works", "Sarah", "Johnson"),
            ("Urban Railings & Ironworks", "Michael", "Chen"), ("FitEquip Solutions", "Laura", "Martinez"),
            ("Metro Transit Authority", "David", "Williams"), ("Classic Wheels Restoration", "Robert", "Taylor"),
            ("Industrial Furniture Co.", "Jennifer", "Anderson"), ("Motorsports Custom", "Chris", "Brown"),
            ("Green Energy Systems", "Amanda", "Davis"), ("Heritage Metal Works", "Thomas", "Miller"),
            ("Marine Equipment Supply", "Patricia", "Wilson"), ("Commercial HVAC Services", "Kevin", "Garcia"),
            ("Playground USA", "Nicole", "Martinez"), ("Office Systems Inc.", "Brian", "Lee"),
            ("AG Equipment Co.", "Steven", "White"),
            (null, "James", "Thompson"), (null, "Mary", "Harris"), (null, "William", "Clark"),
            (null, "Emily", "Lewis"), (null, "Richard", "Walker"), (null, "Barbara", "Hall"),
            (null, "Joseph", "Allen"), (null, "Susan", "Young"), (null, "Charles", "King"),
            (null, "Linda", "Wright"),
        ];

        // The loop length comes from the email array, so names must have at least as many entries
        // or names[i] throws; the fifteen business rows come first, then the residential ones.
        for (int i = 0; i < SeededCustomerEmails.Length; i++)
        {
            // The tuple is split by position, so the order of business, first and last in each
            // entry matters.
            var (business, first, last) = names[i];
            // A customer counts as commercial exactly when its entry has a business name, which
            // then drives credit limit, payment terms and tier.
            bool isCommercial = business != null;
            // Residential customers get "First Last" as their CompanyName. The phone is built from
            // the index: i = 0 gives (555) 200-1000 and i = 3 gives (555) 203-1111, since 1000 + 3
            // × 37 = 1111. Tax exemption follows from the email domain, and commercial customers
            // cycle through the tiers: with four tiers, i = 0 to 3 get Standard to Platinum and i
            // = 4 wraps back to Standard. With no tiers loaded, or for residential customers,
            // PricingTierId stays null.
            var customer = new Customer
            {
                CompanyName = business ?? $"{first} {last}",
                ContactFirstName = first,
                ContactLastName = last,
                Email = SeededCustomerEmails[i],
                Phone = $"(555) {200 + i:D3}-{1000 + i * 37:D4}",
                City = company.City,
                State = company.State,
                IsCommercial = isCommercial,
                // The transit authority is a government body and does not pay sales tax.
                IsTaxExempt = SeededCustomerEmails[i].EndsWith(".gov"),
                CreditLimit = isCommercial ? 5000m : 0m,
                PaymentTerms = isCommercial ? "Net 30" : "Due on receipt",
                PricingTierId = isCommercial && tiers.Count > 0 ? tiers[i % tiers.Count].Id : null,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            };

            // Saved one by one, as the inventory items are, so a rejected row costs only itself.
            try
            {
                // Saving straight after the add keeps a bad row from being retried by the next
                // customer's SaveChangesAsync.
                await _context.Customers.AddAsync(customer);
                await _context.SaveChangesAsync();
                seededCount++;
            }
            catch (Exception ex)
            {
                // The warning names the customer by CompanyName and email, so a residential
                // failure shows the person's full name.
                warnings.Add($"⊘ Skipped: {customer.CompanyName} ({customer.Email}) - {GetFriendlyErrorMessage(ex, "customer")}");
                // Detaching drops the failed entity from the change tracker; otherwise every later
                // save would try to insert it again and fail too.
                if (_context.Entry(customer).State != EntityState.Detached)
                    _context.Entry(customer).State = EntityState.Detached;
            }
        }

        // seededCount plus warnings.Count equals the number of emails, since every pass ends in
        // either a save or a warning.
        return (seededCount, warnings);
    }

    /// <summary>
    /// Seeds one piece of shop equipment per entry of <see cref="SeededEquipmentSerials"/> and
    /// returns how many were inserted, or 0 when the company already has any non-deleted equipment.
    /// </summary>
    private async Task<int> SeedEquipmentAsync(Company company)
    {
        // Any non-deleted equipment for the company is enough to skip the whole set.
        var existingEquipmentCount = await _context.Equipment
            .IgnoreQueryFilters()
            .CountAsync(e => e.CompanyId == company.Id && !e.IsDeleted);

        if (existingEquipmentCount > 0)
        {
            // Zero tells the caller nothing was added; existing equipment is not checked against
            // the serial list.
            return 0;
        }

        // (name, type, manufacturer, model, purchase price, maintenance interval in days), in the
        // order of SeededEquipmentSerials.
        (string Name, string Type, string Manufacturer, string Model, decimal Price, int IntervalDays)[] specs =
        [
            ("Main Batch Oven", "Oven", "Reliant Finishing Systems", "RFS-2400", 38500m, 90),
            ("Small Batch Oven", "Oven", "Reliant Finishing Systems", "RFS-1800", 24500m, 90),
            ("Powder Spray Booth", "Spray Booth", "Nordson", "NOR-1200", 18500m, 30),
            ("Cartridge Collector", "Spray Booth", "Col-Met", "CC-800", 9800m, 60),
            ("Blast Cabinet", "Sandblaster", "Empire Abrasive", "Pro-Finish 4836", 7200m, 30),
            ("Portable Blast Pot", "Sandblaster", "Clemco", "CLM-1012", 4600m, 60),
            ("Rotary Screw Compressor", "Air Compressor", "Atlas Copco", "GA 7.5", 12800m, 90),
            ("Refrigerated Air Dryer", "Air Compressor", "Atlas Copco", "PAC-500", 2400m, 180),
            ("Hot Water Pressure Washer", "Pretreatment", "BE Power Equipment", "BE-4896", 3900m, 90),
            ("Manual Powder Gun", "Coating Gun", "Gema", "OptiFlex 2", 5200m, 30),
        ];

        // One timestamp is taken for the whole batch so that all dates below are offsets from the
        // same moment and CreatedAt matches across rows.
        var now = DateTime.UtcNow;
        var equipment = new List<Equipment>();
        // The loop runs over the serial array and reads specs[i], so specs needs at least as many
        // entries as there are serials, in matching order.
        for (int i = 0; i < SeededEquipmentSerials.Length; i++)
        {
            // spec holds the row's fixed name, type, maker, model, price and maintenance interval;
            // everything else on the entity is derived from i or from now.
            var spec = specs[i];
            // Maintenance dates are spread a week apart: i = 0 was serviced 10 days ago and i = 9
            // was serviced 73 days ago.
            var lastMaintenance = now.AddDays(-(10 + i * 7));
            // Oven detection compares the type text exactly, so only rows whose Type is "Oven" get
            // a load size and cycle time.
            bool isOven = spec.Type == "Oven";
            // EquipmentNumber is the 1-based index padded to three digits, e.g. EQ-001 to EQ-010.
            // Purchase and warranty dates cycle every four rows: i = 0 was bought one year ago
            // with warranty ending a year from now, while i = 3 was bought four years ago with
            // warranty ended two years ago. NextScheduledMaintenance is the last date plus the
            // interval, so the spray booth at i = 2, serviced 24 days ago on a 30-day cycle, is
            // due in 6 days. The i == 0 test gives the first oven 120 sq ft and 50 minutes,
            // matching the "Main Oven" cost row seeded later.
            equipment.Add(new Equipment
            {
                EquipmentName = spec.Name,
                EquipmentType = spec.Type,
                EquipmentNumber = $"EQ-{i + 1:D3}",
                Manufacturer = spec.Manufacturer,
                Model = spec.Model,
                SerialNumber = SeededEquipmentSerials[i],
                PurchaseDate = now.AddYears(-1 - i % 4),
                PurchasePrice = spec.Price,
                WarrantyExpiration = now.AddYears(1 - i % 4),
                Status = EquipmentStatus.Operational,
                Location = isOven ? "Oven Bay" : "Shop Floor",
                RecommendedMaintenanceIntervalDays = spec.IntervalDays,
                LastMaintenanceDate = lastMaintenance,
                NextScheduledMaintenance = lastMaintenance.AddDays(spec.IntervalDays),
                MaxLoadSqFt = isOven ? (i == 0 ? 120m : 40m) : null,
                OvenCycleMinutes = isOven ? (i == 0 ? 50 : 45) : null,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = now
            });
        }

        // One save for all equipment, and a failure is not caught here.
        await _context.Equipment.AddRangeAsync(equipment);
        // Because the save is shared, one bad row rolls back the whole equipment set for this
        // call.
        await _context.SaveChangesAsync();

        // The count comes from the in-memory list, which equals the number stored once the save
        // above returns.
        return equipment.Count;
    }

    /// <summary>
    /// Returns the number of vendors added, or 0 when the company already has any non-deleted
    /// vendor.
    /// </summary>
    private async Task<int> SeedVendorsAsync(Company company)
    {
        // The existence check is a count over the company's non-deleted vendors with query filters
        // off, like the other batch seeders.
        var existingVendorCount = await _context.Set<Vendor>()
            .IgnoreQueryFilters()
            .CountAsync(v => v.CompanyId == company.Id && !v.IsDeleted);

        if (existingVendorCount > 0)
        {
            return 0;
        }

        // Vendor rows carry contact details only; nothing else in this file links inventory items
        // to these vendors.
        var vendors = new List<Vendor>
        {
            new Vendor
            {
                // CompanyId is set first on every vendor so the rows fall under the same company
                // filter the check above uses.
                CompanyId = company.Id,
                CompanyName = "Prismatic Powders",
                ContactName = "Sales",
                Email = "sales@prismaticpowders.com",
                Phone = "800-867-4445",
                Website = "https://www.prismaticpowders.com",
                IsActive = true,
                Country = "USA",
                CreatedAt = DateTime.UtcNow
            },
            new Vendor
            {
                CompanyId = company.Id,
                CompanyName = "Columbia Coatings",
                ContactName = "Sales",
                Email = "info@columbiacoatings.com",
                Phone = "888-265-8247",
                Website = "https://www.columbiacoatings.com",
                IsActive = true,
                Country = "USA",
                CreatedAt = DateTime.UtcNow
            },
            new Vendor
            {
                CompanyId = company.Id,
                CompanyName = "Sherwin-Williams Industrial",
                ContactName = "Account Rep",
                Email = "industrial@sherwin-williams.com",
                Phone = "800-524-5979",
                Website = "https://www.sherwin-williams.com",
                IsActive = true,
                Country = "USA",
                CreatedAt = DateTime.UtcNow
            },
            new Vendor
            {
                CompanyId = company.Id,
                CompanyName = "Ace Hardware Supply",
                ContactName = "Purchasing",
                Email = "supply@acehardware.com",
                Phone = "630-990-6600",
                Website = "https://www.acehardware.com",
                IsActive = true,
                Country = "USA",
                CreatedAt = DateTime.UtcNow
            },
            new Vendor
            {
                CompanyId = company.Id,
                CompanyName = "Fastenal Industrial",
                ContactName = "Sales Team",
                Email = "sales@fastenal.com",
                Phone = "507-454-5374",
                Website = "https://www.fastenal.com",
                IsActive = true,
                Country = "USA",
                CreatedAt = DateTime.UtcNow
            }
        };

        // All five vendors are stored in one save, so a failure leaves none of them and the
        // exception reaches the caller.
        await _context.Set<Vendor>().AddRangeAsync(vendors);
        await _context.SaveChangesAsync();

        return vendors.Count;
    }

    /// <summary>
    /// Returns the number of oven cost rows added (2 on a first run). As a side effect, it may also
    /// fill in the company's catch-all oven rate.
    /// </summary>
    private async Task<int> SeedOvenCostsAsync(Company company)
    {
        // AnyAsync stops at the first match, which is all an all-or-nothing check needs.
        var existingOvens = await _context.Set<OvenCost>()
            .IgnoreQueryFilters()
            .AnyAsync(o => o.CompanyId == company.Id && !o.IsDeleted);

        if (existingOvens)
        {
            return 0;
        }

        // Sample oven rows so a new tenant who hasn't visited Pricing → Costing yet
        // still sees working oven options on the work-order form. $15/hr matches the
        // CompanyOperatingCosts.OvenOperatingCostPerHour default.
        var ovens = new List<OvenCost>
        {
            new OvenCost
            {
                // The two rows mirror the oven entries in the equipment seeder: 120 sq ft and 50
                // minutes for the main oven, 40 sq ft and 45 minutes for the small one.
                // DisplayOrder puts the main oven first.
                CompanyId = company.Id,
                Label = "Main Oven",
                CostPerHour = 15.00m,
                MaxLoadSqFt = 120,
                DefaultCycleMinutes = 50,
                IsActive = true,
                DisplayOrder = 1,
                CreatedAt = DateTime.UtcNow
            },
            new OvenCost
            {
                CompanyId = company.Id,
                Label = "Small Oven",
                CostPerHour = 8.00m,
                MaxLoadSqFt = 40,
                DefaultCycleMinutes = 45,
                IsActive = true,
                DisplayOrder = 2,
                CreatedAt = DateTime.UtcNow
            }
        };

        // The oven rows are saved before the cost-row lookup so that the update below runs as a
        // separate second save.
        await _context.Set<OvenCost>().AddRangeAsync(ovens);
        await _context.SaveChangesAsync();

        // Pre-fill the catch-all OvenOperatingCostPerHour if it's zero so the form's
        // fallback computation produces a sensible cost on first render.
        var costs = await _context.Set<CompanyOperatingCosts>()
            .FirstOrDefaultAsync(c => c.CompanyId == company.Id);
        // Nothing happens when the company has no operating-cost row, or when its oven rate is
        // already non-zero; a rate of 15 set by the operating-cost seeder is left as it is.
        if (costs != null && costs.OvenOperatingCostPerHour == 0)
        {
            // ovens[0] is the main oven, so a zero rate becomes 15.00.
            costs.OvenOperatingCostPerHour = ovens[0].CostPerHour;
            await _context.SaveChangesAsync();
        }

        // The return value counts only the oven rows, not whether the operating-cost rate was
        // changed.
        return ovens.Count;
    }
}
