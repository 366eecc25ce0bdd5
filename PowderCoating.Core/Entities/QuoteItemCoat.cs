using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Represents a powder coat applied to a quote item.
/// Mirrors JobItemCoat for the quote workflow.
/// </summary>
public class QuoteItemCoat : BaseEntity
{
    /// <summary>
    /// FK to QuoteItem
    /// </summary>
    public int QuoteItemId { get; set; }

    /// <summary>
    /// Coat order — 1 = first coat
    /// </summary>
    public int Sequence { get; set; }

    /// <summary>
    /// FK to InventoryItem for the powder
    /// </summary>
    public int? InventoryItemId { get; set; }

    /// <summary>
    /// Display name of the coat.
    /// </summary>
    public string CoatName { get; set; } = string.Empty;

    /// <summary>
    /// Powder color name
    /// </summary>
    public string? ColorName { get; set; }

    /// <summary>
    /// FK to Vendor (Manufacturer) of the powder
    /// </summary>
    public int? VendorId { get; set; }

    /// <summary>
    /// Denormalized powder color code (e.g. "PC2118-1")
    /// </summary>
    public string? ColorCode { get; set; }
    /// <summary>
    /// Finish description copied with the colour at selection time.
    /// </summary>
    public string? Finish { get; set; }

    /// <summary>
    /// Powder cost per pound in USD at selection time.
    /// </summary>
    public decimal? PowderCostPerLb { get; set; }

    /// <summary>Powder quantity to order for this coat.</summary>
    public decimal? PowderToOrder { get; set; }

    /// <summary>Material cost for this coat.</summary>
    public decimal CoatMaterialCost { get; set; }

    /// <summary>Labor cost for this coat.</summary>
    public decimal CoatLaborCost { get; set; }
    /// <summary>
    /// Stored sum of CoatMaterialCost and CoatLaborCost; recompute it when either one changes.
    /// </summary>
    public decimal CoatTotalCost { get; set; }

    /// <summary>Theoretical coverage rate in sq ft per lb.</summary>
    public decimal CoverageSqFtPerLb { get; set; } = 30m;
    /// <summary>
    /// Percent: at 65, only 65% of sprayed powder lands, e.g. 30 sq ft ÷ (30 × 0.65) ≈ 1.54 lb.
    /// </summary>
    public decimal TransferEfficiency { get; set; } = 65m;
    /// <summary>
    /// Free-form coat notes.
    /// </summary>
    public string? Notes { get; set; }

    // Navigation properties
    public virtual QuoteItem QuoteItem { get; set; } = null!;
    /// <summary>
    /// Null when the powder was typed in rather than picked from stock.
    /// </summary>
    public virtual InventoryItem? InventoryItem { get; set; }
    /// <summary>
    /// Powder manufacturer, if known.
    /// </summary>
    public virtual Vendor? Vendor { get; set; }
}
