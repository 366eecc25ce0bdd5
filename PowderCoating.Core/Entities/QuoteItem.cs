using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Represents a line item on a quote (organized into buckets).
/// </summary>
public class QuoteItem : BaseEntity
{
    /// <summary>
    /// FK to Quote
    /// </summary>
    public int QuoteId { get; set; }

    /// <summary>
    /// Line text shown to the customer.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Number of parts; TotalPrice is UnitPrice times Quantity, e.g. 4 × 25.00 = 100.00.
    /// </summary>
    public decimal Quantity { get; set; }

    /// <summary>
    /// Area in sq inches (internal use only; use SurfaceAreaSqFt)
    /// </summary>
    public decimal? SurfaceArea { get; set; }

    /// <summary>
    /// Per-part area in sq ft; 0 for sales items.
    /// </summary>
    public decimal SurfaceAreaSqFt { get; set; }

    /// <summary>
    /// Null for generic, labour and sales lines.
    /// </summary>
    public int? CatalogItemId { get; set; }

    /// <summary>
    /// Effective per-unit price; ManualUnitPrice replaces the computed value when set.
    /// </summary>
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Stored result, so it must be recalculated whenever Quantity or UnitPrice changes.
    /// </summary>
    public decimal TotalPrice { get; set; }

    #region Extended Fields

    /// <summary>
    /// Generic workpiece line — carries a customer-entered SurfaceAreaSqFt instead of
    /// the CatalogItem pricing path. Used when the quote SKU doesn't exist in the catalog.
    /// </summary>
    public bool IsGenericItem { get; set; }

    /// <summary>
    /// Optional manual per-item price. Null = use the normal computed pricing.
    /// </summary>
    public decimal? ManualUnitPrice { get; set; }

    /// <summary>
    /// Per-line powder cost (USD/lb) override, for a powder whose cost doesn't match
    /// the catalog. Null means "fall back to the catalog powder cost".
    /// </summary>
    public decimal? PowderCostOverride { get; set; }

    /// <summary>
    /// True if this is a labour/assembly/shipment line.
    /// </summary>
    public bool IsLaborItem { get; set; }

    /// <summary>
    /// Stock-line / sales item — a part that's priced and quoted but isn't powder-coated.
    /// Carries no SurfaceAreaSqFt (0) and no coats.
    /// </summary>
    public bool IsSalesItem { get; set; }

    /// <summary>
    /// SKU / part-number code the shop assigned this stock line in its own system.
    /// </summary>
    public string? Sku { get; set; }

    /// <summary>True when line requires sandblasting.</summary>
    public bool RequiresSandblasting { get; set; }

    /// <summary>
    /// Adds masking to this line's prep.
    /// </summary>
    public bool RequiresMasking { get; set; }

    /// <summary>
    /// Labour minutes for this line, counted in pricing.
    /// </summary>
    public int EstimatedMinutes { get; set; }

    /// <summary>
    /// Free-form line notes.
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// How complex is this item?
    /// Affects labor time and pricing.
    /// </summary>
    public string? Complexity { get; set; }

    /// <summary>
    /// True if this item was pre-filled by the AI prediction engine.
    /// Used for attribution tracking: which items were AI-generated vs. manually entered.
    /// </summary>
    public bool IsAiItem { get; set; }

    /// <summary>
    /// Comma-separated tags that were injected by the AI engine.
    /// For example: "complex_geometry,high_volume,commercial_client"
    /// </summary>
    public string? AiTags { get; set; }

    /// <summary>
    /// FK back to the prediction row that populated this item — null for manually-entered items.
    /// </summary>
    public int? AiPredictionId { get; set; }
    /// <summary>
    /// Null for lines entered by hand.
    /// </summary>
    public virtual AiItemPrediction? AiPrediction { get; set; }
    #endregion

    // Navigation properties
    public virtual Quote Quote { get; set; } = null!;
    /// <summary>
    /// Navigation for CatalogItemId.
    /// </summary>
    public virtual CatalogItem? CatalogItem { get; set; }

    /// <summary>
    /// Coats applied in Sequence order; empty for sales items.
    /// </summary>
    public virtual ICollection<QuoteItemCoat> Coats { get; set; } = new List<QuoteItemCoat>();
    /// <summary>
    /// Per-item prep; quote-level prep lives in QuotePrepServices.
    /// </summary>
    public virtual ICollection<QuoteItemPrepService> PrepServices { get; set; } = new List<QuoteItemPrepService>();
}
