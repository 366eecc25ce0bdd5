namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// One-to-one operating-cost and pricing settings of a company. Percentages are whole numbers
    /// (30.00 means 30%).
    /// </summary>
    public class CompanyOperatingCosts : BaseEntity
    {
        // Hourly costs
        public decimal StandardLaborRate { get; set; }
        public decimal OvenOperatingCostPerHour { get; set; }
        public decimal SandblasterCostPerHour { get; set; }
        public decimal CoatingBoothCostPerHour { get; set; }

        // Pricing parameters
        public decimal PowderCoatingCostPerSqFt { get; set; }
        public decimal GeneralMarkupPercentage { get; set; }
        /// <summary>
        /// "Percentage" uses RushChargePercentage; otherwise RushChargeFixedAmount applies.
        /// </summary>
        public string? RushChargeType { get; set; }
        public decimal RushChargePercentage { get; set; }
        public decimal RushChargeFixedAmount { get; set; }
        public decimal TaxPercent { get; set; }
        public decimal ShopMinimumCharge { get; set; }
        public int DefaultOvenCycleMinutes { get; set; }

        // Complexity surcharges
        public decimal ComplexitySimplePercent { get; set; }
        public decimal ComplexityModeratePercent { get; set; }
        public decimal ComplexityComplexPercent { get; set; }
        public decimal ComplexityExtremePercent { get; set; }

        // Navigation properties
        public virtual Company? Company { get; set; }
    }
}
