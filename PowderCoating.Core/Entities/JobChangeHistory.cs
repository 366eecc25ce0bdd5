namespace PowderCoating.Core.Entities;

/// <summary>
/// Tracks changes made to an approved job before it is invoiced.
/// If a customer wants changes after the job has been approved but before invoicing,
/// each change is recorded here as a supplement to the original job paperwork.
/// </summary>
public class JobChangeHistory : BaseEntity
{
    /// <summary>
    /// Values are stored as text so any field type fits. OldValue or NewValue is null when absent.
    /// </summary>
    public int JobId { get; set; }
    public string FieldName { get; set; } = string.Empty;
    public string ChangeDescription { get; set; } = string.Empty;
    public string? ChangedByUserId { get; set; }
    public string? OldValue { get; set; }
    public string? NewValue { get; set; }
    public DateTime ChangedAt { get; set; } = DateTime.UtcNow;

    public Job? Job { get; set; }
    public ApplicationUser? ChangedBy { get; set; }
}
