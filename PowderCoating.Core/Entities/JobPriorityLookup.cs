using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Admin-editable lookup for the priority badge shown on job lists and quote queues.
/// Mirrors <see cref="JobStatusLookup"/> and <see cref="QuoteStatusLookup"/> — `PriorityCode`
/// maps to <see cref="JobPriority"/> for the underlying enum behaviors while the
/// label / colour / display order remain admin-editable. Shared-table: rows where
/// `CompanyId == null` are defaults available to everyone; tenant-specific overrides
/// live alongside them.
/// </summary>
public class JobPriorityLookup : BaseEntity
{
    /// <summary>
    /// Stable, application-facing code (e.g. `Normal`, `Rush`).
    /// </summary>
    public string PriorityCode { get; set; } = string.Empty;
    /// <summary>
    /// Label shown on the badge; the code in PriorityCode stays fixed so renaming this never
    /// changes enum behaviour.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
    /// <summary>
    /// Defaults to "secondary" so a new row renders with a neutral badge until an admin picks a
    /// colour.
    /// </summary>
    public string ColorClass { get; set; } = "secondary";
    public string? IconClass { get; set; }
    public string? Description { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// New rows default to system-defined; rows added as tenant overrides need this set to false
    /// explicitly.
    /// </summary>
    public bool IsSystemDefined { get; set; } = true;

    /// <summary>
    /// Jobs that reference this priority row, per tenant or shared.
    /// </summary>
    public virtual ICollection<Job> Jobs { get; set; } = new List<Job>();
}
