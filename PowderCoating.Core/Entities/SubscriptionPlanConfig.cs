namespace PowderCoating.Core.Entities;

/// <summary>
/// Database-backed subscription plan configuration. ONE row per plan, editable by SuperAdmin.
/// </summary>
public class SubscriptionPlanConfig : BaseEntity
{
    /// <summary>
    /// Holds the enum as an int, so reordering or renumbering SubscriptionPlan members would remap
    /// existing rows.
    /// </summary>
    public int Plan { get; set; }                           // SubscriptionPlan enum cast to int
    public string DisplayName { get; set; } = string.Empty;
    public string? Description { get; set; }

    // Capacity limits — -1 means unlimited
    public int MaxUsers { get; set; }
    /// <summary>
    /// Same rule as MaxUsers: -1 means unlimited, and these three have no default, so a new row
    /// starts at 0.
    /// </summary>
    public int MaxActiveJobs { get; set; }
    public int MaxCustomers { get; set; }
    /// <summary>
    /// These limits default to -1, so a new plan allows unlimited quotes, catalog items and photos
    /// unless it is set.
    /// </summary>
    public int MaxQuotes { get; set; } = -1;
    public int MaxCatalogItems { get; set; } = -1;
    public int MaxJobPhotos { get; set; } = -1;
    public int MaxQuotePhotos { get; set; } = -1;

    // Pricing
    public decimal MonthlyPrice { get; set; }
    public decimal AnnualPrice { get; set; }

    // Stripe Price IDs — nullable; set when admin does the Stripe setup flow
    public string? StripePriceIdMonthly { get; set; }
    /// <summary>
    /// While either ID is null, that billing period has no Stripe price to charge against.
    /// </summary>
    public string? StripePriceIdAnnual { get; set; }

    // Feature flags — drive the per-shop upsells
    public bool AllowOnlinePayments { get; set; }
    public bool AllowAccounting { get; set; }
    public bool AllowAiPhotoQuotes { get; set; }
    /// <summary>
    /// Only counts when AllowAiPhotoQuotes is true; -1 removes the monthly cap.
    /// </summary>
    public int MaxAiPhotoQuotesPerMonth { get; set; } = -1;  // -1 = unlimited
    public bool AllowAiInventoryAssist { get; set; }

    public bool IsActive { get; set; } = true;
    /// <summary>
    /// Sets the display order of plans; lower values presumably list first.
    /// </summary>
    public int SortOrder { get; set; }
}
