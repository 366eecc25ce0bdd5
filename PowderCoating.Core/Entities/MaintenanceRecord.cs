/*
 * Records one scheduled or completed maintenance event for a piece of equipment, including the
 * assigned user, the user who performed it, its costs and its downtime. RecurrenceFrequency and
 * RecurrenceEndDate describe how often the event repeats and until when. RecurrenceGroupId and
 * RecurrenceParentId tie each occurrence to its series and to the record it follows, which is
 * loaded through RecurrenceParent.
 */
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Represents a scheduled or completed maintenance event.
/// </summary>
public class MaintenanceRecord : BaseEntity
{
    public int EquipmentId { get; set; }
    public string MaintenanceType { get; set; } = string.Empty;
    public Enums.MaintenanceStatus Status { get; set; }
    public Enums.MaintenancePriority Priority { get; set; } = Enums.MaintenancePriority.Normal;
    public DateTime ScheduledDate { get; set; }
    public DateTime? CompletedDate { get; set; }
    public string? PerformedById { get; set; }
    public string? AssignedUserId { get; set; }
    public string? WorkPerformed { get; set; }
    public string? PartsReplaced { get; set; }
    public decimal LaborCost { get; set; }
    public decimal PartsCost { get; set; }
    /// <summary>
    /// Stored next to LaborCost and PartsCost rather than computed from them. It holds whatever
    /// value the caller sets.
    /// </summary>
    public decimal TotalCost { get; set; }
    public decimal DowntimeHours { get; set; }
    public string? Notes { get; set; }
    public string? TechnicianNotes { get; set; }

    // Generalised recurrence — any maintenance type can auto-schedule its next occurrence
    public bool IsRecurring { get; set; } = false;
    public MaintenanceRecurrenceFrequency? RecurrenceFrequency { get; set; }
    public DateTime? RecurrenceEndDate { get; set; }
    public string? RecurrenceGroupId { get; set; }
    public int? RecurrenceParentId { get; set; }
    public string Description { get; set; } = string.Empty;

    public virtual Equipment Equipment { get; set; } = null!;
    public virtual ApplicationUser? PerformedBy { get; set; }
    public virtual ApplicationUser? AssignedUser { get; set; }
    public virtual MaintenanceRecord? RecurrenceParent { get; set; }
}
