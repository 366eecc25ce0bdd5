namespace PowderCoating.Core.Entities;

/// <summary>
/// Stock item, typically powder, with coating spec data, stock levels and cost tracking.
/// </summary>
public class InventoryItem : BaseEntity
{
    public string SKU { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// Category is also stored as text alongside InventoryCategoryId. Nothing here keeps the two in
    /// step.
    /// </summary>
    public string Category { get; set; } = string.Empty; // Free string — matches dropdown options
    public int? InventoryCategoryId { get; set; }
    public virtual InventoryCategoryLookup? InventoryCategory { get; set; }
    public string UnitOfMeasure { get; set; } = "lbs"; // lbs, pieces, etc.

    // Powder/Coating details
    public string? ColorName { get; set; }
    public string? ColorCode { get; set; } // RAL code or similar
    public string? Finish { get; set; } // Matte, Gloss, Textured, etc.
    public string? Manufacturer { get; set; }
    public string? ManufacturerPartNumber { get; set; }

    // Powder advisor / spec data
    public decimal? CoverageSqFtPerLb { get; set; }          // sq ft per lb at spec thickness
    /// <summary>
    /// Percent, not a fraction. Example: at 30 sq ft/lb and 65, effective coverage is 30 × 0.65 =
    /// 19.5 sq ft per lb.
    /// </summary>
    public decimal? TransferEfficiency { get; set; }          // 0–100 % (e.g. 65 = 65%)
    public decimal? CureTemperatureF { get; set; }            // °F required to cure
    public int? CureTimeMinutes { get; set; }                 // minutes at cure temperature
    public string? ColorFamilies { get; set; }                // comma-separated: "Black, Charcoal"
    public bool RequiresClearCoat { get; set; } = false;
    public string? SpecPageUrl { get; set; }                  // deep link to full spec sheet

    // Inventory levels
    public decimal QuantityOnHand { get; set; } = 0;
    /// <summary>
    /// Thresholds are in UnitOfMeasure units. Zero defaults mean no threshold has been configured.
    /// </summary>
    public decimal ReorderPoint { get; set; } = 0;
    public decimal ReorderQuantity { get; set; } = 0;
    public decimal MinimumStock { get; set; } = 0;
    public decimal MaximumStock { get; set; } = 0;

    // Cost Tracking
    public decimal UnitCost { get; set; } = 0; // Cost per unit (lb, piece, etc.)

    /// <summary>
    /// Quantity-weighted average cost of purchases of this item.
    /// </summary>
    public decimal AverageCost { get; set; } = 0;
    public decimal LastPurchasePrice { get; set; } = 0;
    public DateTime? LastPurchaseDate { get; set; }

    // Supplier Info
    public int? PrimaryVendorId { get; set; }
    public string? VendorPartNumber { get; set; }

    // Location
    public string? Location { get; set; }

    // Notes
    public string? Notes { get; set; }

    // Flags
    public bool IsActive { get; set; } = true;
    public DateTime? DiscontinuedDate { get; set; }
    /// <summary>
    /// GL accounts for stock value and cost of goods. Null falls back to whatever the posting code
    /// chooses.
    /// </summary>
    public int? InventoryAccountId { get; set; }
    public int? CogsAccountId { get; set; }

    public virtual Vendor? PrimaryVendor { get; set; }
    public virtual Account? InventoryAccount { get; set; }
    public virtual Account? CogsAccount { get; set; }
    public virtual ICollection<InventoryTransaction> Transactions { get; set; } = new List<InventoryTransaction>();
}
