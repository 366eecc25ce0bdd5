using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Records every email, SMS, and voice call sent to a customer. Provides audit trail and delivery tracking.
/// </summary>
public class NotificationLog : BaseEntity
{
    /// <summary>
    /// Who received the notification.
    /// </summary>
    public int? CustomerId { get; set; }

    /// <summary>
    /// Scope: exactly one of Job/Quote/Invoice should be set, or all null for shop-wide notifications.
    /// </summary>
    public int? JobId { get; set; }
    /// <summary>
    /// Set together with JobId and InvoiceId only under the one-scope rule above.
    /// </summary>
    public int? QuoteId { get; set; }
    public int? InvoiceId { get; set; }

    /// <summary>
    /// Decides how Recipient is read: an email address for email, an E.164 number for SMS and
    /// voice.
    /// </summary>
    public NotificationChannel Channel { get; set; }
    public NotificationType NotificationType { get; set; }
    /// <summary>
    /// Pairs with ErrorMessage, which carries the details when delivery failed.
    /// </summary>
    public NotificationStatus Status { get; set; }

    /// <summary>
    /// For email only.
    /// </summary>
    public string? Subject { get; set; }

    /// <summary>
    /// Copied at send time so the log still reads correctly after customer details change.
    /// </summary>
    public string RecipientName { get; set; } = string.Empty;

    /// <summary>
    /// Email address or phone number (E.164).
    /// </summary>
    public string Recipient { get; set; } = string.Empty;

    /// <summary>
    /// Rendered message body.
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Error details if delivery failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// UTC timestamp when the notification was sent.
    /// </summary>
    public DateTime SentAt { get; set; }

    // Navigation
    public virtual Customer? Customer { get; set; }
    /// <summary>
    /// Navigation for JobId; loaded only when the matching scope key is set.
    /// </summary>
    public virtual Job? Job { get; set; }
    public virtual Quote? Quote { get; set; }
    public virtual Invoice? Invoice { get; set; }
}
