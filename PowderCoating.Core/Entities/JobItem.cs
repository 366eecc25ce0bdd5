using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// One line on a job, carrying coats, prep services, pricing and complexity data.
/// </summary>
public class JobItem : BaseEntity
{
    public int JobId { get; set; }

    public string Description { get; set; } = string.Empty;
    public decimal Quantity { get; set; }

    // Color / Coating
    public string? ColorName { get; set; }
    public string? ColorCode { get; set; }   // retained for backward compat and job-card prints
    public string? Finish { get; set; }       // Matte, Satin, Gloss, Textured, Candy

    // Surface Area
    public decimal? SurfaceArea { get; set; }
    public decimal SurfaceAreaSqFt { get; set; }

    // Catalog item link
    public int? CatalogItemId { get; set; }

    // Pricing
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Stored total for the line. ManualUnitPrice, when set, overrides the computed per-unit price.
    /// </summary>
    public decimal TotalPrice { get; set; }
    public decimal LaborCost { get; set; } = 0;

    // Generic / custom item fields
    /// <summary>True if this line item was added as a one-off custom item (no catalog entry).</summary>
    public bool IsGenericItem { get; set; } = false;

    /// <summary>Per-unit manual price override set at the job-item level by the estimator.</summary>
    public decimal? ManualUnitPrice { get; set; }

    /// <summary>
    /// For labor service items: if set, powder cost for this line is computed as
    /// Quantity × PowderCostOverride (flat per-part rate). Leave null for mass-based pricing.
    /// </summary>
    public decimal? PowderCostOverride { get; set; }

    /// <summary>
    /// True when this line item was added by clicking a Labor Service card on the Intake screen.
    /// </summary>
    public bool IsLaborItem { get; set; } = false;

    /// <summary>
    /// True when this line item was added by clicking a Sale Item card on the Intake screen.
    /// </summary>
    public bool IsSalesItem { get; set; } = false;

    /// <summary>SKU code snapshot for display in print templates (Labor and Sale items).</summary>
    public string? Sku { get; set; }

    // Per-item prep flags
    public bool RequiresSandblasting { get; set; } = false;
    public bool RequiresMasking { get; set; } = false;
    /// <summary>
    /// Minutes for the item itself. Each prep service's own time is in
    /// JobItemPrepService.EstimatedMinutes.
    /// </summary>
    public int EstimatedMinutes { get; set; } = 0;

    public string? Notes { get; set; }

    // AI / complexity classification
    /// <summary>One of: Easy, Medium, Hard — set manually or by AI.</summary>
    public string? Complexity { get; set; }

    /// <summary>
    /// Comma-separated semantic tags that better describe this item beyond its surface area.
    /// e.g. "wide_flanges, open_box_profile, thick_plate"
    /// </summary>
    public string? AiTags { get; set; }

    /// <summary>AI prediction that populated Complexity and AiTags (null if user-set).</summary>
    public int? AiPredictionId { get; set; }

    // True (default) = prep cost is calculated and included in this item's settled price.
    // False = sandblasting/masking checkboxes are ignored for cost even if flags are set.
    public bool IncludePrepCost { get; set; } = true;

    // Navigation
    public virtual AiItemPrediction? AiPrediction { get; set; }
    public virtual Job Job { get; set; } = null!;
    public virtual CatalogItem? CatalogItem { get; set; }
    public virtual ICollection<JobItemCoat> Coats { get; set; } = new List<JobItemCoat>();
    public virtual ICollection<JobItemPrepService> PrepServices { get; set; } = new List<JobItemPrepService>();
}
