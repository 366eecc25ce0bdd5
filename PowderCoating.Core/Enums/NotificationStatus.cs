namespace PowderCoating.Core.Enums;

/// <summary>
/// Stored as ints; append new statuses at the end.
/// </summary>
public enum NotificationStatus
{
    Sent = 0,
    Failed = 1,
    Skipped = 2,    // user opted out or contact info missing
}
