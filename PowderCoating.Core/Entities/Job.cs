/*
 * The central record for a coating job. It belongs to one customer, may come from a quote, and
 * carries scheduling dates, pricing, discount, approval and intake-inspection data. Status and
 * priority are ids into lookup tables rather than enum values. Work detail hangs off it as child
 * collections, and a single Invoice navigation links the invoice raised for the job.
 */
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

public class Job : BaseEntity
{
    public string JobNumber { get; set; } = string.Empty;
    public int CustomerId { get; set; }
    public int? QuoteId { get; set; }
    public string? AssignedUserId { get; set; }
    
    public int JobStatusId { get; set; }
    public int JobPriorityId { get; set; }
    
    public string Description { get; set; } = string.Empty;
    public DateTime? ScheduledDate { get; set; }
    public DateTime? StartedDate { get; set; }
    public DateTime? CompletedDate { get; set; }
    public DateTime? DueDate { get; set; }
    
    public int? OvenCostId { get; set; }
    /// <summary>
    /// QuotedPrice and FinalPrice are separate stored amounts, and both start at zero.
    /// </summary>
    public decimal QuotedPrice { get; set; } = 0;
    public decimal FinalPrice { get; set; } = 0;
    public bool IsRushJob { get; set; } = false;
    /// <summary>
    /// Every new instance gets a fresh random GUID at construction, so each job has its own code
    /// before it is saved.
    /// </summary>
    public Guid ShopAccessCode { get; set; } = Guid.NewGuid();

    // Job-level discount (applied to subtotal before tax on invoice)
    public Enums.DiscountType DiscountType { get; set; } = Enums.DiscountType.None;
    public decimal DiscountValue { get; set; } = 0;
    public string? DiscountReason { get; set; }
    
    // Tracking
    public decimal? ActualTimeSpentHours { get; set; }
    
    // Customer Communication
    public string? CustomerPO { get; set; }
    public string? SpecialInstructions { get; set; }
    public string? InternalNotes { get; set; }
    public string? Tags { get; set; }
    
    // Approval
    public bool RequiresCustomerApproval { get; set; } = false;
    public bool IsCustomerApproved { get; set; } = false;

    // Intake inspection
    public DateTime? IntakeDate { get; set; }
    public string? IntakeConditionNotes { get; set; }
    public int? IntakePartCount { get; set; }
    public string? IntakeCheckedByUserId { get; set; }

    // Rework jobs
    public bool IsReworkJob { get; set; } = false;
    /// <summary>
    /// A rework job points back to the job it redoes through this id. The id is resolved through
    /// the OriginalJob navigation, which is a reference from one Job to another.
    /// </summary>
    public int? OriginalJobId { get; set; }


    /// <summary>
    /// Names IntakeCheckedByUserId as the foreign key explicitly. The framework's naming convention
    /// for this navigation would otherwise look for a property called IntakeCheckedById.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.ForeignKey("IntakeCheckedByUserId")]
    public virtual ApplicationUser? IntakeCheckedBy { get; set; }
    
    // Navigation
    public virtual OvenCost? OvenCost { get; set; }
    public virtual Customer Customer { get; set; } = null!;
    public virtual Quote? Quote { get; set; }
    public virtual ApplicationUser? AssignedUser { get; set; }
    public virtual JobStatusLookup JobStatus { get; set; } = null!;
    public virtual JobPriorityLookup JobPriority { get; set; } = null!;
    
    public virtual ICollection<JobItem> JobItems { get; set; } = new List<JobItem>();
    public virtual ICollection<JobPhoto> Photos { get; set; } = new List<JobPhoto>();
    public virtual ICollection<JobNote> Notes { get; set; } = new List<JobNote>();
    public virtual ICollection<JobStatusHistory> StatusHistory { get; set; } = new List<JobStatusHistory>();
    public virtual Invoice? Invoice { get; set; }
    public virtual ICollection<JobPrepService> JobPrepServices { get; set; } = new List<JobPrepService>();
    public virtual ICollection<JobTimeEntry> TimeEntries { get; set; } = new List<JobTimeEntry>();
    public virtual ICollection<ReworkRecord> ReworkRecords { get; set; } = new List<ReworkRecord>();
    public virtual Job? OriginalJob { get; set; }
}
