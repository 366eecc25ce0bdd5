namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// Common base of tenant entities: key, owning company, audit stamps and the soft-delete flag.
    /// The DbContext stamps CreatedAt/CreatedBy and UpdatedAt/UpdatedBy and fills a zero CompanyId.
    /// </summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public DateTime CreatedAt { get; set; }
        public string? CreatedBy { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public string? UpdatedBy { get; set; }
        public bool IsDeleted { get; set; }
    }
}
