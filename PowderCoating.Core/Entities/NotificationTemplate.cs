using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A company's message template for one notification type on one channel; bodies use
    /// {{placeholder}} tokens. One template per company, type and channel (unique index).
    /// </summary>
    public class NotificationTemplate : BaseEntity
    {
        public NotificationType NotificationType { get; set; }
        public NotificationChannel Channel { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        /// <summary>
        /// Null for SMS templates, which have no subject.
        /// </summary>
        public string? Subject { get; set; }
        public string Body { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;

        // Navigation properties
        public virtual Company? Company { get; set; }
    }
}
