/*
 * Holds the PlatformSetting key strings as constants, so callers refer to a compile-time name
 * instead of retyping a literal.
 */
namespace PowderCoating.Core.Entities;

/// <summary>
/// Strongly-typed keys for the PlatformSetting table — keeps callers from
/// typo'ing key strings.
/// </summary>
public static class PlatformSettingKeys
{
    /// <summary>
    /// Each value equals its constant's name, and C# copies const values into calling assemblies,
    /// so changing one needs those callers rebuilt and orphans rows stored under the old key.
    /// </summary>
    public const string AdminNotificationEmail       = "AdminNotificationEmail";
    public const string BaseUrl                      = "BaseUrl";
    public const string TrialPeriodDays              = "TrialPeriodDays";
    public const string TrialsEnabled                = "TrialsEnabled";
    public const string QuoteApprovalTokenDays       = "QuoteApprovalTokenDays";
    public const string AuditLogRetentionDays        = "AuditLogRetentionDays";
    public const string StripeWebhookRetentionDays   = "StripeWebhookRetentionDays";
    public const string MaxTenants                   = "MaxTenants";
}
