/*
 * An in-app message made of a title, a body, a free-text type string and an optional link. IsRead
 * and ReadAt record whether and when the message was seen.
 */
namespace PowderCoating.Core.Entities;

public class InAppNotification : BaseEntity
{
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    /// <summary>QuoteAccepted | InvoicePaid | JobStatusChanged | General</summary>
    public string NotificationType { get; set; } = string.Empty;
    public string? Link { get; set; }
    /// <summary>
    /// A new notification starts unread, and ReadAt starts null.
    /// </summary>
    public bool IsRead { get; set; } = false;
    public DateTime? ReadAt { get; set; }

    // Optional FK references (use for "jump to entity" navigation)
    public int? QuoteId { get; set; }
    public int? InvoiceId { get; set; }
    public int? CustomerId { get; set; }

    public virtual Quote? Quote { get; set; }
    public virtual Invoice? Invoice { get; set; }
    public virtual Customer? Customer { get; set; }
}
