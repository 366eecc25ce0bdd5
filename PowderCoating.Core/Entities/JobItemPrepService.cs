namespace PowderCoating.Core.Entities;

/// <summary>
/// A prep service assigned to a specific JobItem (line-item level).
/// </summary>
public class JobItemPrepService : BaseEntity
{
    /// <summary>
    /// Per-item prep service. The same service can also appear job-wide through JobPrepService.
    /// </summary>
    public int JobItemId { get; set; }        // Strongly associates with the job line item
    public int PrepServiceId { get; set; }    // PrepService catalog entry
    /// <summary>
    /// Editable estimate for this service on this item. It defaults to zero rather than the catalog
    /// value.
    /// </summary>
    public int EstimatedMinutes { get; set; } = 0; // Editable time estimate for this service on this item

    // Navigation properties
    public virtual JobItem JobItem { get; set; } = null!;
    public virtual PrepService PrepService { get; set; } = null!;
}
