namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// One audit-trail row: who did what to which record. Not a BaseEntity: CompanyId is null for
    /// system saves, and rows are written by raw SQL, never through the change tracker.
    /// </summary>
    public class AuditLog
    {
        public int Id { get; set; }
        public string? UserId { get; set; }
        public string UserName { get; set; } = string.Empty;
        public int? CompanyId { get; set; }
        public string? CompanyName { get; set; }
        /// <summary>
        /// "Created", "Updated", "Deleted" or "Restored".
        /// </summary>
        public string Action { get; set; } = string.Empty;
        public string EntityType { get; set; } = string.Empty;
        public string? EntityId { get; set; }
        public string? EntityDescription { get; set; }
        /// <summary>
        /// JSON of the changed properties before and after the save.
        /// </summary>
        public string? OldValues { get; set; }
        public string? NewValues { get; set; }
        public string? IpAddress { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
