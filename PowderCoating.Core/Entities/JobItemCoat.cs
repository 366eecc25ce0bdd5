using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// One individual coat layer applied to a JobItem.
/// A JobItem can have one or more coats applied in sequence.
/// </summary>
public class JobItemCoat : BaseEntity
{
    public int JobItemId { get; set; }
    public int Sequence { get; set; }  // 1 = first coat, 2 = second, etc.

    /// <summary>
    /// Name of the coat layer (e.g. "E-Coat", "Cerakote Tan", "Zinc Primer").
    /// </summary>
    public string CoatName { get; set; } = string.Empty;

    /// <summary>
    /// The powder/coating material used. Null when this coat has no inventory record.
    /// </summary>
    public int? InventoryItemId { get; set; }

    // Coating properties
    public string? ColorName { get; set; }
    public int? VendorId { get; set; }
    public string? ColorCode { get; set; }
    public string? Finish { get; set; }

    // Powder / advisor data (snapshotted at estimate time)
    public decimal CoverageSqFtPerLb { get; set; } = 30;
    public decimal TransferEfficiency { get; set; } = 65;  // 0–100

    /// <summary>
    /// Calculated lbs to order, snapshot at estimate time.
    /// </summary>
    public decimal? PowderToOrder { get; set; }

    /// <summary>
    /// Actual lbs consumed for this coat (from gun totalizer or weigh-in).
    /// </summary>
    public decimal? ActualPowderUsedLbs { get; set; }

    // Cost
    public decimal? PowderCostPerLb { get; set; }

    // Ordering workflow
    public bool PowderOrdered { get; set; } = false;
    public DateTime? PowderOrderedAt { get; set; }
    public string? PowderOrderedByUserId { get; set; }

    // Receiving workflow
    public bool PowderReceived { get; set; } = false;
    public DateTime? PowderReceivedAt { get; set; }
    public string? PowderReceivedByUserId { get; set; }
    public decimal? PowderReceivedLbs { get; set; }

    public string? Notes { get; set; }

    // Navigation
    public virtual JobItem JobItem { get; set; } = null!;
    public virtual InventoryItem? InventoryItem { get; set; }
    public virtual Vendor? Vendor { get; set; }
}
