/*
 * Channels a notification can go out on: email or SMS.
 */
namespace PowderCoating.Core.Enums;

public enum NotificationChannel
{
    Email = 0,
    Sms = 1,
}
