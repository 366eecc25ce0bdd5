namespace PowderCoating.Core.Enums;

/// <summary>
/// Stored as ints; the subscription values 10 and 11 go to the shop admin, not to a customer.
/// </summary>
public enum NotificationType
{
    QuoteSent = 0,
    QuoteApproved = 1,
    JobStatusChanged = 2,
    JobReadyForPickup = 3,
    JobCompleted = 4,
    // Sent once when a customer consents to SMS — confirms STOP/HELP keywords as
    // required by CTIA Short Code Monitoring Handbook.
    SmsConsentConfirmation = 5,
    InvoiceSent = 6,
    PaymentReceived = 7,
    QuoteDeclinedByCustomer = 8,
    PaymentReminder = 9,
    // Platform/tenant subscription lifecycle (Stripe renewal)
    SubscriptionExpiryReminder = 10,   // upcoming or final reminder to admin: "your plan ends in N days"
    SubscriptionExpired = 11,          // notice admin: "your account is now paused"
    QuoteActedByCustomer = 12,         // to the shop: a customer approved or declined a quote online
    JobAccepted = 13,                  // SMS to the customer: job accepted, enrolled for text updates
}
