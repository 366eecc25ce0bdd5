namespace PowderCoating.Core.Entities;

/// <summary>
/// Records a single tracked change made to a quote after its initial save.
/// </summary>
public class QuoteChangeHistory : BaseEntity
{
    /// <summary>
    /// FK to the quote that was changed.
    /// </summary>
    public int QuoteId { get; set; }

    /// <summary>
    /// FK to the ApplicationUser who made the change.
    /// Null if the change was made by a background process.
    /// </summary>
    public string? ChangedByUserId { get; set; }

    /// <summary>
    /// Name of the entity property that changed.
    /// </summary>
    public string FieldName { get; set; } = string.Empty;

    /// <summary>
    /// Human-readable description of the change, e.g. "(9.0000) → (4.0000)"
    /// </summary>
    public string ChangeDescription { get; set; } = string.Empty;

    /// <summary>
    /// Value before the change (stored as string for simplicity).
    /// </summary>
    public string? OldValue { get; set; }

    /// <summary>
    /// Value after the change.
    /// </summary>
    public string? NewValue { get; set; }

    /// <summary>
    /// UTC timestamp when the change was saved.
    /// </summary>
    public DateTime ChangedAt { get; set; } = DateTime.UtcNow;

    // Navigation
    public Quote Quote { get; set; } = null!;
    /// <summary>
    /// Null for changes made by a background process.
    /// </summary>
    public ApplicationUser? ChangedBy { get; set; }
}
