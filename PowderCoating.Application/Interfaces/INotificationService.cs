/*
 * Declares the notifications sent as quotes, jobs, invoices and payments move along. Each method
 * takes the entity it is about, plus amounts, a status or dispute data where the event carries
 * them.
 */
using PowderCoating.Core.Entities;

namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Customer and shop notifications for quotes, jobs, invoices and payments.
/// </summary>
public interface INotificationService
{
    /// <summary>
    /// The PDF bytes and file name are optional and default to null, so a quote can be announced
    /// without an attachment.
    /// </summary>
    Task NotifyQuoteSentAsync(Quote quote, byte[]? pdfAttachment = null, string? pdfFilename = null);
    Task NotifyQuoteApprovedAsync(Quote quote);
    Task NotifyJobStatusChangedAsync(Job job, string newStatusCode, string newStatusDisplayName);
    Task NotifyJobCompletedAsync(Job job);
    /// <summary>
    /// Adds an optional payment link next to the optional PDF.
    /// </summary>
    Task NotifyInvoiceSentAsync(Invoice invoice, byte[]? pdfAttachment = null, string? pdfFilename = null, string? paymentUrl = null);
    Task NotifyPaymentReceivedAsync(Invoice invoice, Payment payment);
    Task NotifyPaymentReminderAsync(Invoice invoice, int daysOverdue);
    Task NotifyQuoteActedByCustomerAsync(Quote quote, bool approved, string? declineReason);
    Task NotifySmsConsentGrantedAsync(Customer customer);
    /// <summary>
    /// The amount paid and the surcharge are passed as separate values, and the payment intent id
    /// may be null.
    /// </summary>
    Task NotifyOnlinePaymentReceivedAsync(Invoice invoice, decimal amountPaid, decimal surchargePaid, string? paymentIntentId);
    Task NotifyDepositReceivedAsync(Quote quote, decimal amountPaid, decimal surchargePaid, string? paymentIntentId);
    Task NotifyChargebackAlertAsync(Invoice invoice, string disputeId, decimal amount, string reason);
}
