using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A tenant shop. Its own CompanyId is set to its Id after the first save. Holds the
    /// subscription state and the per-company overrides of the plan limits.
    /// </summary>
    public class Company : BaseEntity
    {
        public string? CompanyName { get; set; }
        /// <summary>
        /// Globally unique short code (unique index), e.g. "DEMO".
        /// </summary>
        public string CompanyCode { get; set; } = string.Empty;
        public string? PrimaryContactName { get; set; }
        public string? PrimaryContactEmail { get; set; }
        public string? Phone { get; set; }
        public string? Address { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? ZipCode { get; set; }
        public string? TimeZone { get; set; }
        public bool IsActive { get; set; } = true;

        // Subscription
        /// <summary>
        /// The SubscriptionPlan enum value stored as an int.
        /// </summary>
        public int SubscriptionPlan { get; set; }
        public SubscriptionStatus SubscriptionStatus { get; set; }
        public DateTime SubscriptionStartDate { get; set; }
        /// <summary>
        /// Null means the subscription never expires.
        /// </summary>
        public DateTime? SubscriptionEndDate { get; set; }
        public bool IsAnnualBilling { get; set; }
        /// <summary>
        /// Comped companies bypass the plan caps and always read as Active.
        /// </summary>
        public bool IsComped { get; set; }
        public string? StripeCustomerId { get; set; }
        public string? StripeSubscriptionId { get; set; }

        // Stripe Connect (online payments)
        public string? StripeAccountId { get; set; }
        public StripeConnectStatus StripeConnectStatus { get; set; }

        // Per-company overrides of the plan limits; null falls back to the plan config.
        public int? MaxUsersOverride { get; set; }
        public int? MaxActiveJobsOverride { get; set; }
        public int? MaxCustomersOverride { get; set; }
        public int? MaxQuotesOverride { get; set; }
        public int? MaxCatalogItemsOverride { get; set; }
        public int? MaxJobPhotosOverride { get; set; }
        public int? MaxQuotePhotosOverride { get; set; }
        public int? MaxAiPhotoQuotesPerMonthOverride { get; set; }

        // Feature toggles
        public bool AiInventoryAssistEnabled { get; set; }
        public bool AiPhotoQuotesEnabled { get; set; }
        public bool? AccountingOverride { get; set; }
        public bool? OnlinePaymentsOverride { get; set; }

        // Marketing email consent
        public bool MarketingEmailOptOut { get; set; }
        public string MarketingUnsubscribeToken { get; set; } = string.Empty;

        // Navigation properties
        public virtual ICollection<ApplicationUser> Users { get; set; } = new List<ApplicationUser>();
        public virtual ICollection<Customer> Customers { get; set; } = new List<Customer>();
        public virtual ICollection<Job> Jobs { get; set; } = new List<Job>();
        public virtual ICollection<Equipment> Equipment { get; set; } = new List<Equipment>();
        public virtual ICollection<Quote> Quotes { get; set; } = new List<Quote>();
        public virtual ICollection<InventoryItem> InventoryItems { get; set; } = new List<InventoryItem>();
        public virtual ICollection<Vendor> Vendors { get; set; } = new List<Vendor>();
        public virtual ICollection<PricingTier> PricingTiers { get; set; } = new List<PricingTier>();
        public virtual ICollection<ShopWorker> ShopWorkers { get; set; } = new List<ShopWorker>();
        public virtual CompanyOperatingCosts? OperatingCosts { get; set; }
        public virtual CompanyPreferences? Preferences { get; set; }
    }
}
