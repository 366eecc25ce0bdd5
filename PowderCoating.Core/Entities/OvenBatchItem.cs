using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Links a JobItem (part) and its JobItemCoat (bake) to an OvenBatch.
/// </summary>
public class OvenBatchItem : BaseEntity
{
    /// <summary>
    /// FK to OvenBatch
    /// </summary>
    public int OvenBatchId { get; set; }

    /// <summary>
    /// FK to Job. Denormalized so a batch can be queried by job without joining through
    /// JobItem + JobItemCoat.
    /// </summary>
    public int JobId { get; set; }

    /// <summary>
    /// FK to JobItem (the part being loaded).
    /// </summary>
    public int JobItemId { get; set; }

    /// <summary>
    /// FK to JobItemCoat (the coat being baked).
    /// </summary>
    public int JobItemCoatId { get; set; }

    /// <summary>
    /// Surface area charged against the batch oven's MaxLoadSqFt.
    /// </summary>
    public decimal SurfaceAreaContribution { get; set; }

    /// <summary>
    /// Pass number of this coat within the batch.
    /// </summary>
    public int CoatPassNumber { get; set; } = 1;

    /// <summary>
    /// Load order of items within the batch.
    /// </summary>
    public int SortOrder { get; set; }

    /// <summary>
    /// Per-item state, tracked separately from the batch Status.
    /// </summary>
    public OvenBatchItemStatus Status { get; set; }
    public string? Notes { get; set; }

    // Navigation properties
    public virtual OvenBatch Batch { get; set; } = null!;
    /// <summary>
    /// Required job link, set from JobId alongside JobItem and JobItemCoat.
    /// </summary>
    public virtual Job Job { get; set; } = null!;
    /// <summary>
    /// Nullable navigation even though JobItemId is a non-null key.
    /// </summary>
    public virtual JobItem? JobItem { get; set; }
    public virtual JobItemCoat? JobItemCoat { get; set; }
}
