namespace PowderCoating.Core.Entities;

/// <summary>
/// Link table between quotes and prep services (many-to-many).
/// </summary>
public class QuotePrepService : BaseEntity
{
    /// <summary>
    /// FK to Quote
    /// </summary>
    public int QuoteId { get; set; }

    /// <summary>
    /// FK to PrepService
    /// </summary>
    public int PrepServiceId { get; set; }

    // Navigation properties
    public virtual Quote Quote { get; set; } = null!;
    /// <summary>
    /// Required navigation; duplicate quote–service pairs are not prevented by this type.
    /// </summary>
    public virtual PrepService PrepService { get; set; } = null!;
}
