/*
 * Named discount tier with a percentage and an active flag, shared by many customers through the
 * Customers collection.
 */
using PowderCoating.Core.Interfaces;

namespace PowderCoating.Core.Entities
{
    public class PricingTier : BaseEntity
    {
        public string TierName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public decimal DiscountPercent { get; set; }
        public bool IsActive { get; set; } = true;

        // Navigation properties
        public virtual ICollection<Customer> Customers { get; set; } = new List<Customer>();
    }
}
