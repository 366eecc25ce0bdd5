namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A pre-priced standard item of the company's catalog, applied to quote, job and invoice
    /// lines. Merchandise items may link to the inventory item they sell.
    /// </summary>
    public class CatalogItem : BaseEntity
    {
        public string SKU { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        /// <summary>
        /// Null when the item sits in no category.
        /// </summary>
        public int? CategoryId { get; set; }
        public decimal DefaultPrice { get; set; }
        public decimal? ApproximateArea { get; set; }
        public int DefaultEstimatedMinutes { get; set; }
        public bool DefaultRequiresSandblasting { get; set; }
        public bool DefaultRequiresMasking { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsActive { get; set; } = true;

        // Merchandise
        public bool IsMerchandise { get; set; }
        public int? InventoryItemId { get; set; }

        // Accounting
        public int? RevenueAccountId { get; set; }
        public int? CogsAccountId { get; set; }

        // Navigation properties
        public virtual CatalogCategory? Category { get; set; }
        public virtual InventoryItem? InventoryItem { get; set; }
        public virtual Account? RevenueAccount { get; set; }
        public virtual Account? CogsAccount { get; set; }
    }
}
