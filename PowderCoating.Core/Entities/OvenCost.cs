using System.ComponentModel.DataAnnotations;

namespace PowderCoating.Core.Entities;

/// <summary>
/// A costable oven, used to price cure floor time on quotes.
/// Cost is per-hour rather than per-batch, so the cost attaches to floor time
/// rather than being spread across surface area.
///
/// Each oven also declares its operational envelope — how much work it physically fits in
/// one firing and the cycle time when the shop doesn't override it.
/// </summary>
public class OvenCost : BaseEntity
{
    /// <summary>
    /// Owning company, if any.
    /// </summary>
    public virtual Company? Company { get; set; }

    /// <summary>
    /// Label is required and limited to 100 characters.
    /// </summary>
    [Required]
    [StringLength(100)]
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Hourly rate, capped at 10000 by validation; multiplied by floor time rather than surface
    /// area.
    /// </summary>
    [Range(0, 10000)]
    public decimal CostPerHour { get; set; }

    /// <summary>
    /// Maximum surface-area sq ft this oven can handle in one cure run. Null when the shop
    /// hasn't quantified the oven's capacity yet.
    /// </summary>
    [Range(0, 100000)]
    public decimal? MaxLoadSqFt { get; set; }

    /// <summary>
    /// Typical cure time for this oven in minutes. Null means "no default".
    /// A per-batch CycleMinutes override is still possible.
    /// </summary>
    [Range(1, 1440)]
    public int? DefaultCycleMinutes { get; set; }

    /// <summary>
    /// Sort key for oven pickers.
    /// </summary>
    public int DisplayOrder { get; set; }
    /// <summary>
    /// Inactive ovens stay on old quotes and jobs but are meant to leave selection lists.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Quotes and jobs that priced cure time against this oven.
    /// </summary>
    public virtual ICollection<Quote> Quotes { get; set; } = new List<Quote>();
    public virtual ICollection<Job> Jobs { get; set; } = new List<Job>();
}
