/*
 * Seeds one company's default catalog of eight categories and their priced items, which intake
 * forms draw on. A single existence check decides whether to seed at all. If seeding goes ahead,
 * the categories are saved first so their Ids are set before any item points at them. The items
 * are then built with each CategoryId taken by list index into that saved list, and with SKUs
 * prefixed by the company code. A second save writes the items, and the method returns how many
 * items it created. All database work goes through the _context field that the partial
 * SeedDataService class shares, so both saves use the same context and change tracker.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Application.Interfaces;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

public partial class SeedDataService : ISeedDataService
{
    /// <summary>
    /// Seeds catalog categories and items for powder coating intake forms.
    /// Called for shops that don't have a catalog yet.
    /// </summary>
    private async Task<int> SeedCatalogAsync(Company company)
    {
        // Only seed if this company doesn't have catalog items yet
        if (await _context.Set<CatalogCategory>()
            .IgnoreQueryFilters()
            .AnyAsync(c => c.CompanyId == company.Id && c.Name == "Automotive Wheels" && !c.IsDeleted))
        {
            // The check uses IgnoreQueryFilters, so global filters on CatalogCategory do not apply
            // here, and only the explicit CompanyId, Name and IsDeleted conditions scope it. The
            // name is the only marker of a seeded catalog. If a company's "Automotive Wheels"
            // category was renamed or soft-deleted, or never existed while other categories did,
            // the check finds nothing and the full set of categories and items is added again. In
            // that case it sits alongside whatever the company already has.
            return 0; // Already seeded
        }

        // Create categories
        var categories = new List<CatalogCategory>
        {
            new()
            {
                // This name must match the literal in the existing-catalog check character for
                // character; changing one without the other makes every later call seed a second
                // copy. The position of each category in this list also matters. The item blocks
                // below refer to categories[0] through categories[7], so reordering, inserting or
                // removing an entry here moves items into the wrong category or throws
                // ArgumentOutOfRangeException. DisplayOrder happens to equal index plus one, but
                // nothing in the code ties the two together.
                Name = "Automotive Wheels",
                Description = "Car, truck, and motorcycle wheels",
                DisplayOrder = 1,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                Name = "Engine Components",
                Description = "Engine parts, covers, and accessories",
                DisplayOrder = 2,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                Name = "Outdoor Furniture",
                Description = "Patio and garden furniture",
                DisplayOrder = 3,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                Name = "Railings & Handrails",
                Description = "Residential and commercial railings",
                DisplayOrder = 4,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                Name = "Gates & Fencing",
                Description = "Gates, fencing panels, and posts",
                DisplayOrder = 5,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                Name = "Fitness Equipment",
                Description = "Gym and exercise equipment components",
                DisplayOrder = 6,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                Name = "Office & Commercial",
                Description = "Office furniture and commercial fixtures",
                DisplayOrder = 7,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                Name = "Shop Merchandise",
                Description = "Branded apparel, accessories, and shop retail items",
                DisplayOrder = 8,
                IsActive = true,
                CompanyId = company.Id,
                CreatedAt = DateTime.UtcNow
            }
        };

        // The categories are added to the same tracked context that later holds the items. No
        // transaction is shown around the two saves, so each SaveChangesAsync commits on its own.
        await _context.Set<CatalogCategory>().AddRangeAsync(categories);
        // This save has to finish before any CatalogItem is built, because every item copies
        // categories[i].Id at construction time. Saving afterwards would let the items read the Id
        // before the save had assigned it. If this call throws, the method stops with nothing
        // written, and a later call runs the whole seed again.
        await _context.SaveChangesAsync();

        // Create catalog items
        var items = new List<CatalogItem>();

        // Automotive Wheels
        var wheelsPrefix = company.CompanyCode + "-WHL";
        // Each SKU is the prefix plus a fixed suffix. For example, a CompanyCode of "ABC" gives
        // wheelsPrefix "ABC-WHL", so the first item's SKU is "ABC-WHL-14STL". A null CompanyCode
        // concatenates as an empty string, giving "-WHL-14STL". Every wheel requires sandblasting,
        // and only the chrome and custom wheels also require masking. Prices rise with rim size,
        // from 45.00 at 14 inches to 110.00 for the 22-inch truck wheel.
        items.AddRange(new[]
        {
            new CatalogItem { Name = "14\" Steel Wheel", SKU = $"{wheelsPrefix}-14STL", CategoryId = categories[0].Id, DefaultPrice = 45.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 25, DisplayOrder = 1, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "15\" Aluminum Alloy Wheel", SKU = $"{wheelsPrefix}-15ALU", CategoryId = categories[0].Id, DefaultPrice = 65.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 30, DisplayOrder = 2, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "16\" Aluminum Alloy Wheel", SKU = $"{wheelsPrefix}-16ALU", CategoryId = categories[0].Id, DefaultPrice = 70.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 30, DisplayOrder = 3, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "17\" Aluminum Alloy Wheel", SKU = $"{wheelsPrefix}-17ALU", CategoryId = categories[0].Id, DefaultPrice = 75.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 35, DisplayOrder = 4, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "18\" Aluminum Alloy Wheel", SKU = $"{wheelsPrefix}-18ALU", CategoryId = categories[0].Id, DefaultPrice = 80.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 35, DisplayOrder = 5, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "20\" Aluminum Alloy Wheel", SKU = $"{wheelsPrefix}-20ALU", CategoryId = categories[0].Id, DefaultPrice = 90.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 40, DisplayOrder = 6, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "22\" Truck Wheel", SKU = $"{wheelsPrefix}-22TRK", CategoryId = categories[0].Id, DefaultPrice = 110.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 45, DisplayOrder = 7, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Chrome Wheel (Re-coating)", SKU = $"{wheelsPrefix}-CHR", CategoryId = categories[0].Id, DefaultPrice = 125.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 60, DisplayOrder = 8, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Motorcycle Wheel", SKU = $"{wheelsPrefix}-MCYCLE", CategoryId = categories[0].Id, DefaultPrice = 55.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 30, DisplayOrder = 9, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Custom/Specialty Wheel", SKU = $"{wheelsPrefix}-CUSTOM", CategoryId = categories[0].Id, DefaultPrice = 95.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 50, DisplayOrder = 10, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        });

        // Engine Components
        var enginePrefix = company.CompanyCode + "-ENG";
        // categories[1] is Engine Components. Every item here requires sandblasting, and all but
        // the air cleaner housing also require masking. The estimated minutes track part size,
        // with the 4-cylinder valve cover at 45, the 6-cylinder at 60, and the 8-cylinder pair at
        // 90. DisplayOrder starts again at 1, so it orders items only within their own category.
        items.AddRange(new[]
        {
            new CatalogItem { Name = "4-Cylinder Valve Cover", SKU = $"{enginePrefix}-VC4", CategoryId = categories[1].Id, DefaultPrice = 45.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 45, DisplayOrder = 1, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "6-Cylinder Valve Cover", SKU = $"{enginePrefix}-VC6", CategoryId = categories[1].Id, DefaultPrice = 55.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 60, DisplayOrder = 2, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "8-Cylinder Valve Cover (Pair)", SKU = $"{enginePrefix}-VC8", CategoryId = categories[1].Id, DefaultPrice = 85.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 90, DisplayOrder = 3, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Intake Manifold", SKU = $"{enginePrefix}-IM", CategoryId = categories[1].Id, DefaultPrice = 65.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 75, DisplayOrder = 4, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Oil Pan", SKU = $"{enginePrefix}-PAN", CategoryId = categories[1].Id, DefaultPrice = 40.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 40, DisplayOrder = 5, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Timing Cover", SKU = $"{enginePrefix}-TC", CategoryId = categories[1].Id, DefaultPrice = 38.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 35, DisplayOrder = 6, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Air Cleaner Housing", SKU = $"{enginePrefix}-AC", CategoryId = categories[1].Id, DefaultPrice = 35.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 30, DisplayOrder = 7, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Transmission Pan", SKU = $"{enginePrefix}-TPAN", CategoryId = categories[1].Id, DefaultPrice = 42.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 40, DisplayOrder = 8, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        });

        // Outdoor Furniture
        var furniturePrefix = company.CompanyCode + "-FURN";
        // categories[2] is Outdoor Furniture. No item in this block requires masking. The small
        // and large table frames differ by 20.00 and 15 minutes: 75.00 and 50 minutes against
        // 95.00 and 65 minutes.
        items.AddRange(new[]
        {
            new CatalogItem { Name = "Patio Chair Frame", SKU = $"{furniturePrefix}-CHAIR", CategoryId = categories[2].Id, DefaultPrice = 40.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 30, DisplayOrder = 1, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Patio Table Frame (Small)", SKU = $"{furniturePrefix}-TBLS", CategoryId = categories[2].Id, DefaultPrice = 75.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 50, DisplayOrder = 2, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Patio Table Frame (Large)", SKU = $"{furniturePrefix}-TBLL", CategoryId = categories[2].Id, DefaultPrice = 95.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 65, DisplayOrder = 3, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Bench Frame", SKU = $"{furniturePrefix}-BENCH", CategoryId = categories[2].Id, DefaultPrice = 85.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 55, DisplayOrder = 4, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Umbrella Stand", SKU = $"{furniturePrefix}-UMBR", CategoryId = categories[2].Id, DefaultPrice = 45.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 25, DisplayOrder = 5, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Planter Box Frame", SKU = $"{furniturePrefix}-PLTR", CategoryId = categories[2].Id, DefaultPrice = 55.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 35, DisplayOrder = 6, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Garden Trellis", SKU = $"{furniturePrefix}-TREL", CategoryId = categories[2].Id, DefaultPrice = 65.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 40, DisplayOrder = 7, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        });

        // Railings & Handrails
        var railPrefix = company.CompanyCode + "-RAIL";
        // categories[3] is Railings & Handrails. Several names state the unit that their defaults
        // apply to, such as a linear foot, a step or one baluster. For those items, DefaultPrice
        // and DefaultEstimatedMinutes are per-unit figures; the Railing Section, for example, is
        // 12.00 and 8 minutes per linear foot. The finial and the ornamental panel insert are the
        // only masked items here.
        items.AddRange(new[]
        {
            new CatalogItem { Name = "Railing Section (Linear Foot)", SKU = $"{railPrefix}-LF", CategoryId = categories[3].Id, DefaultPrice = 12.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 8, DisplayOrder = 1, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Stair Railing (Per Step)", SKU = $"{railPrefix}-STEP", CategoryId = categories[3].Id, DefaultPrice = 18.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 12, DisplayOrder = 2, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Baluster (Each)", SKU = $"{railPrefix}-BAL", CategoryId = categories[3].Id, DefaultPrice = 5.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 3, DisplayOrder = 3, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Newel Post", SKU = $"{railPrefix}-POST", CategoryId = categories[3].Id, DefaultPrice = 35.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 20, DisplayOrder = 4, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Decorative Finial", SKU = $"{railPrefix}-FIN", CategoryId = categories[3].Id, DefaultPrice = 15.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 12, DisplayOrder = 5, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Wall-Mount Bracket", SKU = $"{railPrefix}-BRKT", CategoryId = categories[3].Id, DefaultPrice = 8.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 5, DisplayOrder = 6, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Corner Post Assembly", SKU = $"{railPrefix}-CRNR", CategoryId = categories[3].Id, DefaultPrice = 42.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 25, DisplayOrder = 7, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Ornamental Panel Insert", SKU = $"{railPrefix}-PNL", CategoryId = categories[3].Id, DefaultPrice = 28.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 18, DisplayOrder = 8, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        });

        // Gates & Fencing
        var gatePrefix = company.CompanyCode + "-GATE";
        // categories[4] is Gates & Fencing. The gate items use gatePrefix, but the two fence
        // panels and the post build their SKUs straight from the company code. With "ABC", the
        // fence panels get "ABC-FENCE-64" and "ABC-FENCE-86", and the post gets "ABC-FENCE-POST".
        // A lookup by the "ABC-GATE" prefix therefore returns only the gates and the topper from
        // this category.
        items.AddRange(new[]
        {
            new CatalogItem { Name = "Single Gate (3' x 4')", SKU = $"{gatePrefix}-S34", CategoryId = categories[4].Id, DefaultPrice = 150.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 90, DisplayOrder = 1, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Single Gate (4' x 6')", SKU = $"{gatePrefix}-S46", CategoryId = categories[4].Id, DefaultPrice = 195.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 110, DisplayOrder = 2, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Double Gate (8' x 6')", SKU = $"{gatePrefix}-D86", CategoryId = categories[4].Id, DefaultPrice = 325.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 180, DisplayOrder = 3, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Fence Panel (6' x 4')", SKU = $"{company.CompanyCode}-FENCE-64", CategoryId = categories[4].Id, DefaultPrice = 95.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 55, DisplayOrder = 4, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Fence Panel (8' x 6')", SKU = $"{company.CompanyCode}-FENCE-86", CategoryId = categories[4].Id, DefaultPrice = 125.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 70, DisplayOrder = 5, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Gate/Fence Post", SKU = $"{company.CompanyCode}-FENCE-POST", CategoryId = categories[4].Id, DefaultPrice = 32.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 18, DisplayOrder = 6, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Decorative Gate Topper", SKU = $"{gatePrefix}-TOP", CategoryId = categories[4].Id, DefaultPrice = 45.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = true, DefaultEstimatedMinutes = 25, DisplayOrder = 7, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        });

        // Fitness Equipment
        var fitPrefix = company.CompanyCode + "-FIT";
        // categories[5] is Fitness Equipment. None of its items require masking. Its estimated
        // minutes are the highest in the catalog apart from the 180-minute double gate, with the
        // cable machine frame at 130 minutes and 225.00.
        items.AddRange(new[]
        {
            new CatalogItem { Name = "Weight Rack Frame", SKU = $"{fitPrefix}-RACK", CategoryId = categories[5].Id, DefaultPrice = 185.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 100, DisplayOrder = 1, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Bench Press Frame", SKU = $"{fitPrefix}-BENCH", CategoryId = categories[5].Id, DefaultPrice = 145.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 85, DisplayOrder = 2, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Cable Machine Frame", SKU = $"{fitPrefix}-CABLE", CategoryId = categories[5].Id, DefaultPrice = 225.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 130, DisplayOrder = 3, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Dumbbell Stand", SKU = $"{fitPrefix}-DBSTD", CategoryId = categories[5].Id, DefaultPrice = 95.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 55, DisplayOrder = 4, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Pull-Up Bar Frame", SKU = $"{fitPrefix}-PULLUP", CategoryId = categories[5].Id, DefaultPrice = 110.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 65, DisplayOrder = 5, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        });

        // Office & Commercial
        var officePrefix = company.CompanyCode + "-OFF";
        // categories[6] is Office & Commercial. The Safety Railing/Barrier lives here under the
        // "-OFF" prefix, so its SKU for "ABC" is "ABC-OFF-SAFE", separate from the "-RAIL" items
        // in categories[3].
        items.AddRange(new[]
        {
            new CatalogItem { Name = "Office Desk Frame", SKU = $"{officePrefix}-DESK", CategoryId = categories[6].Id, DefaultPrice = 125.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 70, DisplayOrder = 1, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Filing Cabinet Frame", SKU = $"{officePrefix}-FILE", CategoryId = categories[6].Id, DefaultPrice = 95.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 55, DisplayOrder = 2, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Shelving Unit (5-Tier)", SKU = $"{officePrefix}-SHELF", CategoryId = categories[6].Id, DefaultPrice = 115.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 65, DisplayOrder = 3, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Display Rack", SKU = $"{officePrefix}-DISP", CategoryId = categories[6].Id, DefaultPrice = 85.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 50, DisplayOrder = 4, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Safety Railing/Barrier", SKU = $"{officePrefix}-SAFE", CategoryId = categories[6].Id, DefaultPrice = 145.00m, DefaultRequiresSandblasting = true, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 80, DisplayOrder = 5, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        });

        // Shop Merchandise (Walk-in retail - apparel, accessories, etc.)
        var merchPrefix = company.CompanyCode + "-MERCH";
        // categories[7] is Shop Merchandise. Every item in it has sandblasting and masking set to
        // false and DefaultEstimatedMinutes set to 0, unlike all the coating categories above.
        // Apparel is grouped into size bands rather than one item per size. The S/M/L shirt
        // carries the "-TEE-S" suffix and costs 15.00, against 17.00 for XL and 19.00 for 2XL/3XL.
        items.AddRange(new[]
        {
            // T-Shirts & Apparel
            new CatalogItem { Name = "T-Shirt (S/M/L)", SKU = $"{merchPrefix}-TEE-S", CategoryId = categories[7].Id, DefaultPrice = 15.00m, DefaultRequiresSandblasting = false, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 0, DisplayOrder = 1, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "T-Shirt (XL)", SKU = $"{merchPrefix}-TEE-XL", CategoryId = categories[7].Id, DefaultPrice = 17.00m, DefaultRequiresSandblasting = false, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 0, DisplayOrder = 2, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "T-Shirt (2XL/3XL)", SKU = $"{merchPrefix}-TEE-2X", CategoryId = categories[7].Id, DefaultPrice = 19.00m, DefaultRequiresSandblasting = false, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 0, DisplayOrder = 3, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Hoodie", SKU = $"{merchPrefix}-HOOD", CategoryId = categories[7].Id, DefaultPrice = 45.00m, DefaultRequiresSandblasting = false, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 0, DisplayOrder = 4, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },

            // Hats & Headwear
            new CatalogItem { Name = "Trucker Hat", SKU = $"{merchPrefix}-HAT-T", CategoryId = categories[7].Id, DefaultPrice = 22.00m, DefaultRequiresSandblasting = false, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 0, DisplayOrder = 5, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Snapback Hat", SKU = $"{merchPrefix}-HAT-S", CategoryId = categories[7].Id, DefaultPrice = 28.00m, DefaultRequiresSandblasting = false, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 0, DisplayOrder = 6, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },

            // Accessories
            new CatalogItem { Name = "Sticker Pack (5-pack)", SKU = $"{merchPrefix}-STICKER", CategoryId = categories[7].Id, DefaultPrice = 8.00m, DefaultRequiresSandblasting = false, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 0, DisplayOrder = 7, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Can Koozie", SKU = $"{merchPrefix}-KOOZ", CategoryId = categories[7].Id, DefaultPrice = 5.00m, DefaultRequiresSandblasting = false, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 0, DisplayOrder = 8, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },

            // Display Items
            new CatalogItem { Name = "Powder Coat Color Sample Board", SKU = $"{merchPrefix}-SMPL", CategoryId = categories[7].Id, DefaultPrice = 25.00m, DefaultRequiresSandblasting = false, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 0, DisplayOrder = 9, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow },
            new CatalogItem { Name = "Gift Card", SKU = $"{merchPrefix}-GIFT", CategoryId = categories[7].Id, DefaultPrice = 50.00m, DefaultRequiresSandblasting = false, DefaultRequiresMasking = false, DefaultEstimatedMinutes = 0, DisplayOrder = 10, IsActive = true, CompanyId = company.Id, CreatedAt = DateTime.UtcNow }
        });

        // All items go in as one batch. The count is 10 wheels, 8 engine parts, 7 furniture
        // pieces, 8 railing parts, 7 gate and fence items, 5 fitness frames, 5 office pieces and
        // 10 merchandise items, which makes 60 in total.
        await _context.Set<CatalogItem>().AddRangeAsync(items);
        // The categories were already committed by the earlier save, so a failure here leaves the
        // company with all eight categories and no items. Because the existence check looks only
        // for the category, a later call then returns 0 and does not add the missing items.
        await _context.SaveChangesAsync();

        // The count covers items only, so a fresh seed returns 60, the eight categories are not
        // included, and the already-seeded path returns 0.
        return items.Count;
    }
}
