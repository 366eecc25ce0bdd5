namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A category of the company's catalog of standard items; categories nest under a parent.
    /// </summary>
    public class CatalogCategory : BaseEntity
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsActive { get; set; } = true;
        public bool IsMerchandise { get; set; }

        /// <summary>
        /// Null for a top-level category.
        /// </summary>
        public int? ParentCategoryId { get; set; }

        // Navigation properties
        public virtual CatalogCategory? ParentCategory { get; set; }
        public virtual ICollection<CatalogCategory> SubCategories { get; set; } = new List<CatalogCategory>();
        public virtual ICollection<CatalogItem> Items { get; set; } = new List<CatalogItem>();
    }
}
