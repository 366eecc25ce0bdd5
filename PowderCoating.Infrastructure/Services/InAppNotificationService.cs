/*
 * Adds one in-app notification row for each distinct company that has at least one SuperAdmin
 * user, then saves them together. Any failure is logged and swallowed, so callers never see it.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Writes in-app notifications. Super-admin notices are stored under the company the super
/// admins belong to, since the notification row carries no recipient of its own.
/// </summary>
public class InAppNotificationService : IInAppNotificationService
{
    private readonly ApplicationDbContext _context;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly ILogger<InAppNotificationService> _logger;

    public InAppNotificationService(ApplicationDbContext context, UserManager<ApplicationUser> userManager,
        ILogger<InAppNotificationService> logger)
    {
        _context = context;
        _userManager = userManager;
        _logger = logger;
    }

    public async Task CreateForSuperAdminsAsync(string title, string message, string notificationType, string? relatedEntityUrl = null)
    {
        try
        {
            var superAdmins = await _userManager.GetUsersInRoleAsync("SuperAdmin");
            // Distinct keeps one row per company: three super admins spread over two companies
            // give two rows. With no super admins nothing is added, and the save writes nothing.
            foreach (var companyId in superAdmins.Select(u => u.CompanyId).Distinct())
            {
                _context.InAppNotifications.Add(new InAppNotification
                {
                    CompanyId = companyId,
                    Title = title,
                    Message = message,
                    NotificationType = notificationType,
                    Link = relatedEntityUrl
                });
            }
            // One save covers every row. A failure goes to the catch below, which logs only the
            // title.
            await _context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not create super-admin notification {Title}", title);
        }
    }
}
