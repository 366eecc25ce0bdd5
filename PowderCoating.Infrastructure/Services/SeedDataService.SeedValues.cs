using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Seeds the database with richly related demo data for a powder-coating shop:
/// customers, jobs, quotes, invoices, bills, expenses, and inventory.
/// </summary>
public partial class SeedDataService : ISeedDataService
{
    // ------------------------------------------------------------------
    // Natural keys used to detect already-seeded records.
    // ------------------------------------------------------------------
    private static readonly string[] SeededCustomerEmails =
    [
        "john.smith@acmemfg.com", "sjohnson@precisionauto.com", "mchen@urbanrailings.com",
        "lmartinez@fitequip.com", "dwilliams@metrota.gov", "rtaylor@classicwheels.com",
        "janderson@indfurniture.com", "cbrown@motorsportscustom.com", "adavis@greenenergy.com",
        "tmiller@heritagemetal.com", "pwilson@marineequip.com", "kgarcia@commercialhvac.com",
        "nmartinez@playgroundusa.com", "blee@officesystems.com", "swhite@agequipment.com",
        "jthompson@email.com", "mharris@email.com", "wclark@email.com",
        "elewis@email.com", "rwalker@email.com", "bhall@email.com", "jallen@email.com",
        "syoung@email.com", "cking@email.com", "lwright@email.com",
    ];

    /// <summary>
    /// Serials of the seeded equipment. A record whose serial is in this list is treated as already
    /// seeded, so changing an entry makes the next run add a duplicate instead of skipping it.
    /// </summary>
    private static readonly string[] SeededEquipmentSerials =
    [
        "RFS240023456", "RFS180012789", "NOR120045678", "CC800034512", "EMP483623890",
        "CLM101223456", "ATC7523467", "PAC50034521", "BE489612345", "GEM0623456",
    ];

    /// <summary>
    /// Category names double as natural keys. An entry renamed here no longer matches rows seeded
    /// earlier under the old name.
    /// </summary>
    private static readonly string[] SeededCatalogCategoryNames =
    [
        "Automotive Wheels", "Engine Components", "Outdoor Furniture",
        "Railings & Handrails", "Gates & Fencing", "Fitness Equipment", "Office & Commercial",
        "Shop Merchandise",
    ];

    /// <summary>
    /// Only the suffix is fixed, so a seeded SKU is recognised by how it ends and the prefix is
    /// free to vary. The -PWD- entries are powder colours, and the last two fall outside that
    /// group.
    /// </summary>
    private static readonly string[] SeededInventorySkuSuffixes =
    [
        "-PWD-BLK-001", "-PWD-WHT-001", "-PWD-RED-001", "-PWD-BLU-001", "-PWD-GRY-001",
        "-PWD-YEL-001", "-PWD-ORG-001", "-PWD-GRN-001", "-CLN-001", "-MSK-001",
    ];

    /// <summary>
    /// Tier names are matched exactly. "Standard" and "standard" would count as different tiers.
    /// </summary>
    private static readonly string[] SeededPricingTierNames =
        ["Standard", "Silver", "Gold", "Platinum"];

    // ------------------------------------------------------------------
    // Pure helpers — no DbContext state.
    // ------------------------------------------------------------------

    /// <summary>
    /// Maps a seeded job's position to a lifecycle status, walking the shop pipeline
    /// from intake through the terminal states. Pure function of the seed index —
    /// no randomness, deterministic across runs.
    /// </summary>
    internal static string StageForIndex(int i) => i switch
    {
        < 4 => "PENDING",
        < 7 => "QUOTED",
        < 11 => "APPROVED",
        < 15 => "IN_PREPARATION",
        < 19 => "SANDBLASTING",
        < 22 => "MASKING_TAPING",
        < 25 => "CLEANING",
        < 28 => "IN_OVEN",
        < 32 => "COATING",
        < 35 => "CURING",
        < 38 => "QUALITY_CHECK",
        < 43 => "COMPLETED",
        < 47 => "READY_FOR_PICKUP",
        47 => "DELIVERED",
        48 => "ON_HOLD",
        _ => "CANCELLED",
    };

    /// <summary>Maps a seeded job's position to a priority by the last digit of its index.</summary>
    internal static string PriorityForIndex(int i) => (i % 10) switch
    {
        0 or 1 => "RUSH",
        2 or 3 => "URGENT",
        4 or 5 or 6 => "HIGH",
        _ => "NORMAL",
    };

    /// <summary>
    /// Per-line definition for a seeded job: description, finish, masking, blasting,
    /// and labor minutes. <paramref name="i"/> is the job index; <paramref name="j"/>
    /// distinguishes the lines of a job. Pure function of (i, j) — no DbContext.
    /// </summary>
    internal static (string Description, string ColorList, bool MaskingRequired, bool FineBlasting, int LaborMinutes) JobLineSeed(int i, int j) => ((i * 3 + j) % 15) switch
    {
        0 => ("18\" Aluminum Wheels — Matte Black", "Matte Black", true, false, 45),
        1 => ("17\" Steel Wheels — Gloss White", "Gloss White", false, false, 30),
        2 => ("Valve Covers — Wrinkle Red", "Wrinkle Red", true, true, 40),
        3 => ("Motorcycle Frame — Flat Black", "Flat Black", true, false, 90),
        4 => ("Steel Shelving Units", "Textured Gray", true, false, 55),
        5 => ("Industrial Machine Guard Panels", "Safety Yellow", false, false, 35),
        6 => ("Aluminum Window Frames", "Satin Bronze", false, true, 50),
        7 => ("Steel Handrail — 40 ft run", "Gloss Black", true, false, 120),
        8 => ("Wrought Iron Gate", "Hammered Black", true, false, 180),
        9 => ("Brake Calipers — Gloss Yellow", "Gloss Yellow", false, true, 35),
        10 => ("Restaurant Chair Frames (set of 20)", "Hammered Bronze", false, false, 60),
        11 => ("Bicycle Frame — Candy Blue", "Candy Blue", true, true, 60),
        12 => ("Compressor Tank", "Safety Orange", true, false, 45),
        13 => ("Patio Furniture Set", "Textured Beige", false, false, 50),
        _ => ("Custom Steel Parts — Batch", "Matte Gray", true, false, 40),
    };

    /// <summary>Item-description pool for a catalog category. category: 0=Automotive, 1=Industrial Metal, 2=Architectural, 3=Fitness, 4=Marine, 5=Furniture, other=Miscellaneous.</summary>
    internal static string[] ItemDescsForCategory(int category) => category switch
    {
        0 => ["18\" Aluminum Wheels — Matte Black", "17\" Steel Wheels — Gloss White", "20\" Alloy Wheels — Satin Silver",
              "16\" Chrome Replica Wheels — Gloss Black", "Motorcycle Frame — Flat Black", "Motorcycle Swingarm & Forks — Gloss Black",
              "Exhaust Headers — High-Temp Flat Black", "Intake Manifold — Wrinkle Red", "Valve Covers — Gloss Red", "Brake Calipers — Gloss Yellow"],
        1 => ["Steel Shelving Units (10-shelf set)", "Industrial Equipment Frame", "Machine Guard Panels",
              "Conveyor Frame Sections", "Heavy Equipment Brackets", "Pump Housing Assembly",
              "Control Panel Enclosure", "Storage Rack System", "Scissor Lift Platform", "Compressor Tank"],
        2 => ["Aluminum Window Frames (set of 8)", "Steel Handrail System — 40 ft", "Wrought Iron Fence Panels (6-panel set)",
              "Entry Gate — Custom Design", "Structural Steel Columns (set of 4)", "Balcony Railing — Satin Black",
              "Steel Door Frames (3 units)", "Architectural Steel Beams", "Decorative Ironwork — Stair Baluster", "Aluminum Storefront Frame"],
        3 => ["Commercial Gym Equipment Frame", "Weight Rack & Benches", "Outdoor Playground Equipment Parts",
              "Bicycle Frame — Gloss Blue", "BMX Frame Set — Candy Red"],
        4 => ["Boat Trailer Frame — Marine Grade", "Aluminum Dock Cleats & Hardware", "Outboard Motor Bracket",
              "Marine Fuel Tank Brackets"],
        5 => ["Restaurant Chair Frames (set of 20)", "Steel Dining Table Bases (set of 8)",
              "Patio Furniture Set — 6 Pieces", "Café Chairs — Hammered Bronze (12-pc)", "Commercial Bar Stools (set of 10)"],
        _ => ["Custom Steel Parts — Batch Order", "Agricultural Equipment Panels", "Traffic Sign Frames (set of 15)",
              "Utility Trailer Hitch Assembly", "Solar Panel Mounting Brackets"],
    };

    /// <summary>
    /// Palette entry for a color index, wrapped into 0..8: (ColorName, MaskingRequired,
    /// FineBlasting, LaborMinutes, SurfaceAreaSqFt). Indices outside 0..7 fall back to Flat Black.
    /// </summary>
    internal static (string ColorName, bool MaskingRequired, bool FineBlasting, int LaborMinutes, decimal SurfaceAreaSqFt) ColorPaletteSeed(int i) => (i % 9) switch
    {
        0 => ("Matte Black", true, false, 45, 12.0m),
        1 => ("Gloss White", false, false, 30, 8.5m),
        2 => ("Satin Silver", true, true, 60, 15.0m),
        3 => ("Candy Red", false, true, 35, 9.0m),
        4 => ("Textured Gray", true, false, 50, 18.0m),
        5 => ("Gloss Black", true, false, 40, 11.0m),
        6 => ("Hammered Bronze", false, false, 55, 20.0m),
        7 => ("Satin Graphite", true, true, 65, 25.0m),
        _ => ("Flat Black", true, false, 35, 10.0m),
    };

    /// <summary>
    /// Maps a seeded quote's position to a quote status: mostly DRAFT/SENT and
    /// APPROVED, with REJECTED/EXPIRED at the tail.
    /// </summary>
    internal static string StatusForIndex(int i) => i switch
    {
        < 8 => "DRAFT",
        < 20 => "SENT",
        < 55 => "APPROVED",
        < 65 => "REJECTED",
        _ => "EXPIRED",
    };

    /// <summary>Quote status code for a seeded quote's position (see <see cref="StatusForIndex"/>).</summary>
    internal static string GetQuoteStatusCode(int i) => StatusForIndex(i);

    /// <summary>Item-description pool for a seeded quote's category (see <see cref="ItemDescsForCategory"/>).</summary>
    internal static string[] GetQuoteJobTemplates(int category) => ItemDescsForCategory(category);

    /// <summary>
    /// Line spec for a seeded quote item: (Finish, RequiresSandblasting, RequiresMasking,
    /// EstimatedMinutes, SurfaceAreaSqFt), read from the color palette entry of the same index.
    /// </summary>
    internal static (string, bool, bool, int, decimal) GetQuoteItemSpec(int i)
    {
        var spec = ColorPaletteSeed(i);
        return (spec.ColorName, spec.FineBlasting, spec.MaskingRequired, spec.LaborMinutes, spec.SurfaceAreaSqFt);
    }
}
