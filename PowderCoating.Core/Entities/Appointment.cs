namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A calendar appointment with a customer, optionally linked to a job and assigned to a user.
    /// Type and status point at the company's appointment lookups.
    /// </summary>
    public class Appointment : BaseEntity
    {
        public string AppointmentNumber { get; set; } = string.Empty;
        public int CustomerId { get; set; }
        public int? JobId { get; set; }
        public int AppointmentTypeId { get; set; }
        public int AppointmentStatusId { get; set; }
        public string? AssignedUserId { get; set; }

        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Location { get; set; }
        public string? Notes { get; set; }

        // Schedule
        public DateTime ScheduledStartTime { get; set; }
        public DateTime ScheduledEndTime { get; set; }
        public bool IsAllDay { get; set; }
        public int Capacity { get; set; }

        // Reminder
        public bool IsReminderEnabled { get; set; }
        public int ReminderMinutesBefore { get; set; }

        // Navigation properties
        public virtual ApplicationUser? AssignedUser { get; set; }
    }
}
