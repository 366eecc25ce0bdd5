namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// Admin-editable appointment status of a company (e.g. SCHEDULED, COMPLETED).
    /// </summary>
    public class AppointmentStatusLookup : BaseEntity
    {
        public string StatusCode { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public int DisplayOrder { get; set; }
        public string ColorClass { get; set; } = string.Empty;
        public string? IconClass { get; set; }
        public string? Description { get; set; }
        public bool IsActive { get; set; } = true;
        public bool IsSystemDefined { get; set; }
        /// <summary>
        /// True for statuses that end an appointment (Completed, Cancelled, No Show).
        /// </summary>
        public bool IsTerminalStatus { get; set; }
    }
}
