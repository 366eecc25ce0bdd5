using System.ComponentModel.DataAnnotations;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Per-coat audit trail of powder actually consumed on a job.
/// Captures the estimated amount AND the actual amount the operator reported after
/// the coat — so managers can spot coverage anomalies and catch operations mistakes.
/// </summary>
public class PowderUsageLog : BaseEntity
{
    /// <summary>
    /// Job the coat belongs to, kept alongside JobItemId and JobItemCoatId.
    /// </summary>
    public int JobId { get; set; }
    /// <summary>
    /// Required navigation, set from JobId.
    /// </summary>
    public virtual Job Job { get; set; } = null!;

    /// <summary>The job item the recorded coat belongs to.</summary>
    public int JobItemId { get; set; }
    /// <summary>
    /// Required navigation, set from JobItemId.
    /// </summary>
    public virtual JobItem JobItem { get; set; } = null!;

    /// <summary>Owning coat. Every PowderUsageLog is per-coat.</summary>
    public int JobItemCoatId { get; set; }
    /// <summary>
    /// Required navigation; one log row describes one coat.
    /// </summary>
    public virtual JobItemCoat JobItemCoat { get; set; } = null!;

    /// <summary>Powder inventory item selected for this coat (if DB-sourced).</summary>
    public int? InventoryItemId { get; set; }
    /// <summary>
    /// Null when the powder came from free-text coat fields rather than stock.
    /// </summary>
    public virtual InventoryItem? InventoryItem { get; set; }

    /// <summary>
    /// The inventory transaction recorded when this coat was recorded as used.
    /// </summary>
    public int? InventoryTransactionId { get; set; }
    /// <summary>
    /// Null when no stock movement was posted, such as for non-inventory powder.
    /// </summary>
    public virtual InventoryTransaction? InventoryTransaction { get; set; }

    /// <summary>Actual lbs consumed on this coat (as reported by the operator).</summary>
    public decimal ActualLbsUsed { get; set; }

    /// <summary>
    /// The powder estimate the system computed for this coat.
    /// </summary>
    public decimal EstimatedLbs { get; set; }

    /// <summary>
    /// ActualLbsUsed − EstimatedLbs (can be negative when material is left over).
    /// Stored so reports don't need to recompute it on the fly.
    /// </summary>
    public decimal VarianceLbs { get; set; }

    /// <summary>When the usage was logged.</summary>
    public DateTime RecordedAt { get; set; } = DateTime.UtcNow;

    /// <summary>Who logged the actual coat usage for this coat.</summary>
    public string RecordedByUserId { get; set; } = string.Empty;

    /// <summary>Optional per-coat note (color shifts, recoat reasons, etc.).</summary>
    public string? Notes { get; set; }
}
