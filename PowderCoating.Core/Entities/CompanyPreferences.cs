namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// One-to-one preferences of a company: outgoing email identity, QuickBooks migration state
    /// and setup-wizard completion.
    /// </summary>
    public class CompanyPreferences : BaseEntity
    {
        public string? EmailFromAddress { get; set; }
        public string? EmailFromName { get; set; }
        /// <summary>
        /// True when the company works in metric units; read by ITenantContext.UseMetricSystemAsync.
        /// </summary>
        public bool UseMetricSystem { get; set; }

        // QuickBooks migration
        public bool MigratingFromQuickBooks { get; set; }
        public string? QbMigrationStateJson { get; set; }

        // Setup wizard
        public DateTime? SetupWizardCompletedAt { get; set; }
        public string? SetupWizardCompletedByName { get; set; }
        public string? SetupWizardCompletedByUserId { get; set; }

        // Navigation properties
        public virtual Company? Company { get; set; }
    }
}
