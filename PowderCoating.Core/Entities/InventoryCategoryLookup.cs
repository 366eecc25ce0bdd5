using System.Collections.Generic;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Admin-managed dropdown values for InventoryItem.Category.
/// </summary>
public class InventoryCategoryLookup : BaseEntity
{
    /// <summary>Stored in InventoryItem.Category. Unique. Enum-like (Titlecase with underscores).</summary>
    public string CategoryCode { get; set; } = string.Empty;

    /// <summary>What users see in the UI.</summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Sort key for the dropdown. Ties have no defined order here.
    /// </summary>
    public int DisplayOrder { get; set; }
    public string? Description { get; set; }

    /// <summary>True if powder-catalog screen should show this category's items.</summary>
    public bool IsCoating { get; set; }

    public bool IsActive { get; set; } = true;

    /// <summary>System-defined rows seeded at install — can be deactivated but not deleted.</summary>
    public bool IsSystemDefined { get; set; } = true;

    /// <summary>
    /// Items linked through InventoryCategoryId. Items matched only by the Category string are not
    /// included.
    /// </summary>
    public virtual ICollection<InventoryItem> InventoryItems { get; set; } = new List<InventoryItem>();
}
