/*
 * Declares one asynchronous contract for raising an in-app notification from a title, message and
 * type.
 */
namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Writes in-app notifications.
/// </summary>
public interface IInAppNotificationService
{
    /// <summary>
    /// The related URL is optional and defaults to null when callers omit it.
    /// </summary>
    Task CreateForSuperAdminsAsync(string title, string message, string notificationType, string? relatedEntityUrl = null);
}
