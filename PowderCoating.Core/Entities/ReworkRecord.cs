/*
 * Tracks a defect found on a job, or on one of its items when JobItemId is set: how and by whom it
 * was found, estimated and actual cost, whether the customer is billed, and its status, resolution
 * and resolution date.
 */
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities
{
    public class ReworkRecord : BaseEntity
    {
        public int JobId { get; set; }
        public int? JobItemId { get; set; }
        /// <summary>
        /// Points at a separate follow-up job; both this key and JobId reference Job, so Job and
        /// ReworkJob navigate to the same table.
        /// </summary>
        public int? ReworkJobId { get; set; }
        public ReworkType ReworkType { get; set; }
        public ReworkReason Reason { get; set; }
        public ReworkDiscoveredBy DiscoveredBy { get; set; }
        public string? ReportedByName { get; set; }
        public decimal EstimatedReworkCost { get; set; }
        public decimal ActualReworkCost { get; set; }
        public bool IsBillableToCustomer { get; set; }
        public string? BillingNotes { get; set; }
        public ReworkStatus Status { get; set; }
        public ReworkResolution? Resolution { get; set; }
        public DateTime? ResolvedDate { get; set; }
        public string? ResolutionNotes { get; set; }
        public string DefectDescription { get; set; } = string.Empty;
        public DateTime DiscoveredDate { get; set; } = DateTime.UtcNow;

        // Navigation properties
        public virtual Job? Job { get; set; }
        public virtual JobItem? JobItem { get; set; }
        public virtual Job? ReworkJob { get; set; }
    }
}
