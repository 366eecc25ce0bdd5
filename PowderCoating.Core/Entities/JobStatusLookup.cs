using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Admin-editable lookup for job statuses, sitting on top of the static <see cref="JobStatus"/> enum.
/// `StatusCode` matches the enum name (so behaviour logic can still switch on the enum), while
/// `DisplayName`, `DisplayOrder`, `ColorClass`, `IsTerminalStatus`, `IsWorkInProgressStatus`,
/// and `WorkflowCategory` are all data-driven.
///
/// Rows where `CompanyId == null` are shared system statuses visible to every shop.
/// Tenant-specific statuses (e.g. "Awaiting Customer Proof") are added by Admin.
/// </summary>
public class JobStatusLookup : BaseEntity
{
    /// <summary>
    /// Stable code matched against <see cref="JobStatus"/> enum name for system-defined rows.
    /// Custom statuses can use any unique code that doesn't collide with the enum.
    /// </summary>
    public string StatusCode { get; set; } = string.Empty;

    /// <summary>
    /// Free to rename on custom rows; for system-defined rows the StatusCode, not this label,
    /// carries the enum coupling.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Sort key for status pickers and boards; ties are not broken by anything in this type.
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Defaults to "secondary" so rows without an admin-chosen colour still render a neutral badge.
    /// </summary>
    public string ColorClass { get; set; } = "secondary";

    public string? IconClass { get; set; }

    /// <summary>
    /// True for terminal statuses (Completed, Cancelled, etc).
    /// </summary>
    public bool IsTerminalStatus { get; set; }

    /// <summary>
    /// True for statuses where the shop is actively producing work.
    /// </summary>
    public bool IsWorkInProgressStatus { get; set; }

    /// <summary>
    /// Admin-facing explanation only; no behaviour reads from it here.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Inactive rows stay in place so existing jobs and history keep their status reference.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// True for the stages seeded from the <see cref="JobStatus"/> enum. Those rows can't
    /// be renamed or deleted from the UI because their behaviour is enum-coupled.
    /// </summary>
    public bool IsSystemDefined { get; set; } = true;

    /// <summary>
    /// Free-form label grouping statuses for analytics + filtering, e.g.
    /// "PrePress", "Production", "QC", "Finishing", "Billing".
    /// </summary>
    public string? WorkflowCategory { get; set; }

    /// <summary>
    /// Jobs currently sitting in this status.
    /// </summary>
    public virtual ICollection<Job> Jobs { get; set; } = new List<Job>();
    /// <summary>
    /// Two separate collections because a history row references this lookup twice, once as the old
    /// status and once as the new one.
    /// </summary>
    public virtual ICollection<JobStatusHistory> FromStatusHistory { get; set; } = new List<JobStatusHistory>();
    public virtual ICollection<JobStatusHistory> ToStatusHistory { get; set; } = new List<JobStatusHistory>();
}
