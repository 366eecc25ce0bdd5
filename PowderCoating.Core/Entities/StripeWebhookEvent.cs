namespace PowderCoating.Core.Entities;

/// <summary>
/// Stored as ints, so keep the explicit values stable for rows already saved.
/// </summary>
public enum StripeWebhookEventStatus
{
    /// <summary>Row inserted, dispatch not yet started.</summary>
    Received = 0,
    /// <summary>Handled and persisted successfully.</summary>
    Processed = 1,
    /// <summary>Handler threw — ErrorMessage has details. Kept for replay/forensics.</summary>
    Failed = 2,
    /// <summary>Event type not handled by us (no-op).</summary>
    Ignored = 3
}

/// <summary>
/// Raw incoming Stripe webhook payload — kept for idempotency, audit, and forensics.
/// </summary>
public class StripeWebhookEvent
{
    /// <summary>
    /// A long key, unlike the int Id on BaseEntity, since every incoming webhook adds a row.
    /// </summary>
    public long Id { get; set; }
    /// <summary>
    /// The Stripe event ID, used to detect a redelivered event so it is not handled twice.
    /// </summary>
    public string EventId { get; set; } = string.Empty;       // e.g. "evt_1Pxyz…"
    public string EventType { get; set; } = string.Empty;     // e.g. "checkout.session.completed"
    public string RawJson { get; set; } = string.Empty;
    public DateTime ReceivedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Starts as Received, so a row that stays Received means dispatch never finished.
    /// </summary>
    public StripeWebhookEventStatus Status { get; set; } = StripeWebhookEventStatus.Received;
    public string? ErrorMessage { get; set; }
    public DateTime? ProcessedAt { get; set; }

    /// <summary>Set after the company is resolved from the event payload.</summary>
    public int? CompanyId { get; set; }
}
