using System.ComponentModel.DataAnnotations;

namespace PowderCoating.Core.Entities;

/// <summary>
/// One line in a <see cref="JobTemplate"/> — the estimator-visible decisions for a single
/// part (material choice, blast, mask, color per coat) but no status or dates.
/// Mirrors <see cref="JobItem"/> in shape.
/// </summary>
public class JobTemplateItem : BaseEntity
{
    /// <summary>
    /// Owning template; items have no meaning outside it.
    /// </summary>
    public int JobTemplateId { get; set; }
    public virtual JobTemplate? JobTemplate { get; set; }

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to 1 so a freshly added line prices as a single part.
    /// </summary>
    public decimal Quantity { get; set; } = 1;

    public decimal SurfaceAreaSqFt { get; set; }

    /// <summary>
    /// Null for generic or labour lines that don't price from the catalog.
    /// </summary>
    public int? CatalogItemId { get; set; }
    public virtual CatalogItem? CatalogItem { get; set; }

    public bool IsGenericItem { get; set; }

    public bool IsLaborItem { get; set; }

    /// <summary>
    /// When set, overrides computed pricing for this line; null keeps the normal pricing path.
    /// </summary>
    public decimal? ManualUnitPrice { get; set; }

    public bool RequiresSandblasting { get; set; }

    public bool RequiresMasking { get; set; }

    public bool IncludePrepCost { get; set; }

    public int EstimatedMinutes { get; set; }

    public string? Complexity { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Preserves line order when the template is stamped onto a quote.
    /// </summary>
    public int DisplayOrder { get; set; }

    public virtual ICollection<JobTemplateItemCoat> Coats { get; set; } = new List<JobTemplateItemCoat>();
    public virtual ICollection<JobTemplateItemPrepService> PrepServices { get; set; } = new List<JobTemplateItemPrepService>();
}

/// <summary>
/// Coat row for a template item — powder selection only, no runtime flags.
/// </summary>
public class JobTemplateItemCoat : BaseEntity
{
    public int JobTemplateItemId { get; set; }
    public virtual JobTemplateItem? JobTemplateItem { get; set; }

    /// <summary>
    /// Coat order within the item, matching the quote-side convention where 1 is the first coat.
    /// </summary>
    public int Sequence { get; set; }

    public string CoatName { get; set; } = string.Empty;

    public int? InventoryItemId { get; set; }
    public virtual InventoryItem? InventoryItem { get; set; }

    public string? ColorName { get; set; }

    public int? VendorId { get; set; }
    public virtual Vendor? Vendor { get; set; }

    public string? ColorCode { get; set; }
    public string? Finish { get; set; }
    public decimal? PowderCostPerLb { get; set; }
    /// <summary>
    /// Default coverage of 30 sq ft per lb, copied onto quote coats.
    /// </summary>
    public decimal CoverageSqFtPerLb { get; set; } = 30m;
    /// <summary>
    /// Percent, not a fraction: 65 means 65% of sprayed powder lands on the part.
    /// </summary>
    public decimal TransferEfficiency { get; set; } = 65m;
    public string? Notes { get; set; }
}

/// <summary>Prep service link — same shape as JobItemPrepService minus runtime status.</summary>
public class JobTemplateItemPrepService : BaseEntity
{
    public int JobTemplateItemId { get; set; }
    public virtual JobTemplateItem? JobTemplateItem { get; set; }

    public int PrepServiceId { get; set; }
    public virtual PrepService? PrepService { get; set; }

    /// <summary>
    /// Per-item override for this prep service's time on the part.
    /// </summary>
    public int EstimatedMinutes { get; set; }
}
