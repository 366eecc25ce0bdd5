/*
 * Declares the contract for emailing platform administrators about new company sign-ups, submitted
 * bug reports, and companies that expire or enter a grace period.
 */
namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Emails the platform administrators about platform-level events.
/// </summary>
public interface IAdminNotificationService
{
    Task NotifyNewCompanyRegisteredAsync(
        int companyId, string companyName, string planName,
        string contactName, string contactEmail);

    Task NotifyBugReportSubmittedAsync(
        int bugReportId, string title, string description,
        string priority, string submittedByName, string companyName);

    Task NotifyCompanyExpiredAsync(
        int companyId, string companyName, string contactEmail, DateTime expiredOn);

    /// <summary>
    /// Takes the date the grace period ends, while NotifyCompanyExpiredAsync takes the date expiry
    /// took effect.
    /// </summary>
    Task NotifyCompanyGracePeriodAsync(
        int companyId, string companyName, string contactEmail, DateTime gracePeriodEndsOn);
}
