namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// Admin-editable appointment type of a company (e.g. DROP_OFF, PICK_UP).
    /// </summary>
    public class AppointmentTypeLookup : BaseEntity
    {
        public string TypeCode { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public int DisplayOrder { get; set; }
        public string ColorClass { get; set; } = string.Empty;
        public string? IconClass { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// True when an appointment of this type should be linked to a job.
        /// </summary>
        public bool RequiresJobLink { get; set; }
        public bool IsActive { get; set; } = true;
        public bool IsSystemDefined { get; set; }
    }
}
