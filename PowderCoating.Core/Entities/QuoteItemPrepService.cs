namespace PowderCoating.Core.Entities;

/// <summary>
/// Link table between quote items and prep services.
/// </summary>
public class QuoteItemPrepService : BaseEntity
{
    /// <summary>
    /// FK to QuoteItem
    /// </summary>
    public int QuoteItemId { get; set; }

    /// <summary>
    /// FK to PrepService
    /// </summary>
    public int PrepServiceId { get; set; }

    /// <summary>
    /// OVERRIDE: Estimated minutes for this prep service on this item (defaults to size-based estimate)
    /// </summary>
    public int EstimatedMinutes { get; set; }

    // Navigation properties
    public virtual QuoteItem QuoteItem { get; set; } = null!;
    /// <summary>
    /// Required navigation, set from PrepServiceId.
    /// </summary>
    public virtual PrepService PrepService { get; set; } = null!;
}
